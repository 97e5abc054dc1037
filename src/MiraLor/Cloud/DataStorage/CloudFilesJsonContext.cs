using System.Text.Json.Serialization;
using MiraLor.Cloud.DataStorage.XmlSerialization;

namespace MiraLor.Cloud.DataStorage;

[JsonSerializable(typeof(CloudFilesData))]
[JsonSourceGenerationOptions(WriteIndented = true)]
internal partial class CloudFilesJsonContext : JsonSerializerContext
{
}
