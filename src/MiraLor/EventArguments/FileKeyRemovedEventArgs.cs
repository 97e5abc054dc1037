/*
 * Event data carrying the FileKey that was removed; the constructor rejects null, so handlers can
 * read RemovedKey without a null check.
 */
using System;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.EventArguments
{
    public class FileKeyRemovedEventArgs : EventArgs
    {
        public FileKeyRemovedEventArgs(FileKey removedKey)
        {
            if (removedKey is null)
                throw new System.ArgumentNullException(nameof(removedKey));

            RemovedKey = removedKey;
        }

        public FileKey RemovedKey { get; private set; }
    }
}
