/*
 * Reads and writes the cloud file list as a JSON object with a Files array, using
 * CloudFilesJsonContext's generated metadata.
 */
using MiraLor.Cloud.DataStorage.XmlSerialization;
using System.Text.Json;

namespace MiraLor.Cloud.DataStorage;

public static class CloudFilesJson
{
    public static CloudFileData[] Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // A zero-length stream, such as a newly created store, reads as an empty list; a JSON null
        // also gives an empty array.
        if (stream.Length == 0)
        {
            return [];
        }

        // Rewinds because the caller's stream position may not be at the start.
        stream.Position = 0;
        return JsonSerializer.Deserialize(stream, CloudFilesJsonContext.Default.CloudFilesData)?.Files ?? [];
    }

    public static void Write(Stream stream, CloudFileData[] files)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(files);

        stream.Seek(0, SeekOrigin.Begin);
        // Truncating first means a shorter list leaves no trailing bytes from the previous
        // content.
        stream.SetLength(0);

        JsonSerializer.Serialize(stream, new CloudFilesData { Files = files }, CloudFilesJsonContext.Default.CloudFilesData);
    }
}
