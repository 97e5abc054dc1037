using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.Cloud.DataStorage;

[System.Text.Json.Serialization.JsonSerializable(typeof(MiraLor.Cloud.DataStorage.XmlSerialization.CloudFilesData))]
[System.Text.Json.Serialization.JsonSourceGenerationOptions(WriteIndented = true)]
internal partial class CloudFilesJsonContext : System.Text.Json.Serialization.JsonSerializerContext
{
}
