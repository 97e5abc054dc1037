/*
 * Writes the open-files store to a stream as JSON in the same OpenFiles shape that
 * OpenFilesJsonLoader reads back.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.Json;
using MiraLor.FileSystemInteractions.Loading;

namespace MiraLor.FileSystemInteractions.Saving
{
    public class OpenFilesJsonSaver : IOpenFilesSaver
    {
        private Stream _stream;

        public OpenFilesJsonSaver(Stream stream)
        {
            _stream = stream ?? throw new System.ArgumentNullException("stream");
        }

        public void Save(OpenFilesManager openFilesManager)
        {
            if (openFilesManager is null) throw new System.ArgumentNullException("openFilesManager");

            // Truncating before writing stops bytes from an earlier, longer store from trailing
            // the new JSON and making it unreadable. This needs a seekable, writable stream.
            _stream.Seek(0, SeekOrigin.Begin);
            _stream.SetLength(0);

            OpenFiles openFilesPersister = new OpenFiles();
            openFilesPersister.Files = openFilesManager.GetOpenFiles().ToArray();
            JsonSerializer.Serialize(_stream, openFilesPersister, OpenFilesJsonContext.Default.OpenFiles);
        }
    }
}
