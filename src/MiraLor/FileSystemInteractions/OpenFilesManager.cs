/*
 * Tracks open documents in memory by FileKey, rejecting duplicate keys on Add and treating Remove
 * of a missing key as a no-op. FindSameDocument first tries an exact key match. Failing that, it
 * derives an account and file key from local mapped, unversioned cloud, or shared-link keys and
 * searches every open file for it. Load fills the dictionary from a loader and skips duplicates,
 * while Save hands the whole manager to a saver.
 */
using MiraLor.Cloud;
using MiraLor.FileSystemInteractions.Loading;
using MiraLor.FileSystemInteractions.Saving;
using MiraLor.FileSystemInteractions.XmlSerialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiraLor.FileSystemInteractions
{
    public class OpenFilesManager
    {
        private Dictionary<FileKey, OpenFile> _openFiles;

        public OpenFilesManager()
        {
            _openFiles = new Dictionary<FileKey, OpenFile>();
        }

        public void Add(FileKey key, OpenFile openFile)
        {
            if (_openFiles.ContainsKey(key))
            {
                throw new ArgumentException("Key already existed!");
            }

            _openFiles.Add(key, openFile);
        }

        public OpenFile Find(FileKey key)
        {
            // Returns null when the key is absent, because TryGetValue leaves result at its
            // default.
            _openFiles.TryGetValue(key, out var result);
            return result;
        }

        public OpenFile FindSameDocument(FileKey key)
        {
            var openFile = Find(key);
            if (openFile != null)
            {
                return openFile;
            }

            FileId fileId;
            switch (key)
            {
                // Local keys without a mapped file, and cloud keys that carry a version, fall
                // through to the default case and can only match exactly.
                case LocalFileKey localFileKey when localFileKey.MappedFile != null:
                    fileId = new FileId(localFileKey.MappedFile.Account, localFileKey.MappedFile.FileKey);
                    break;

                case CloudFileKey cloudFileKey when string.IsNullOrEmpty(cloudFileKey.Version):
                    fileId = new FileId(cloudFileKey.FileId.Account, cloudFileKey.FileId.FileKey);
                    break;

                case SharedLinkKey sharedLinkKey:
                    fileId = new FileId(sharedLinkKey.FileId.Account, sharedLinkKey.FileId.FileKey);
                    break;

                default:
                    return null;
            }

            // Compares the derived id with each open file's key through EqualsBy and returns the
            // first hit in dictionary enumeration order.
            return GetOpenFiles().FirstOrDefault(file => file.FileKey.EqualsBy(fileId));
        }

        public void Remove(FileKey key)
        {
            _openFiles.Remove(key);
        }

        public IEnumerable<OpenFile> GetOpenFiles()
        {
            // ToList takes a snapshot, so callers may Add or Remove while iterating the result.
            return _openFiles.Values.ToList();
        }

        public IEnumerable<KeyValuePair<FileKey, OpenFile>> GetAll()
        {
            // Unlike GetOpenFiles, this and GetKeys return live views, so changing the dictionary
            // during their enumeration throws.
            return _openFiles.AsEnumerable();
        }

        public IEnumerable<FileKey> GetKeys()
        {
            return _openFiles.Keys;
        }

        public void Load(IOpenFilesLoader loader)
        {
            var loadedOpenFiles = loader.Load();
            foreach (var openFile in loadedOpenFiles)
            {
                try
                {
                    // Add throws ArgumentException on a duplicate key, so the first loaded file
                    // for a key wins and loading continues with the rest.
                    Add(openFile.FileKey, openFile);
                }
                catch (ArgumentException)
                {
                    // Repeated fileKeys should be ignored and new keys added
                    continue;
                }
            }
        }

        public void Save(IOpenFilesSaver saver)
        {
            saver.Save(this);
        }
    }
}
