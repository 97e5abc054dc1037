using System.Text.Json;
using System.Text.Json.Serialization;
using MiraLor.FileSystemInteractions.Loading;

namespace MiraLor.FileSystemInteractions;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(OpenFiles))]
internal partial class OpenFilesJsonContext : JsonSerializerContext
{
}
