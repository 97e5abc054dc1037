/*
 * Reads the open-files store from a stream as JSON and yields its entries; a null or empty stream,
 * a JSON null or a missing Files array all give an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.Json;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.FileSystemInteractions.Loading
{
    public class OpenFilesJsonLoader : IOpenFilesLoader
    {
        private Stream _stream;

        public OpenFilesJsonLoader(Stream stream)
        {
            _stream = stream;
        }

        public IEnumerable<OpenFile> Load()
        {
            if (_stream is not null && _stream.Length > 0)
            {
                // Rewinds first because the same stream may already have been read or written;
                // Length and Position need a seekable stream.
                _stream.Position = 0;

                var openFiles = JsonSerializer.Deserialize(_stream, OpenFilesJsonContext.Default.OpenFiles);

                if (openFiles?.Files is not null)
                    return openFiles.Files;
            }

            return Enumerable.Empty<OpenFile>();
        }
    }
}
