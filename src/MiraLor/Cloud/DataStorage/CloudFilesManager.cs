/*
 * Keeps CloudFileData entries in memory, indexed by each entry's FileKey, and groups six
 * store-related paths in a record. Add throws on a duplicate key, Remove does nothing for a
 * missing one, and GetCloudFiles returns a copied list, so callers may add or remove entries while
 * iterating it.
 */
using System.Collections.Generic;
using System.Linq;
using MiraLor.Cloud.DataStorage.XmlSerialization;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.Cloud.DataStorage
{
    public class CloudFilesManager
    {
        Dictionary<FileKey, CloudFileData> _data;
        
        public CloudFilesManager()
        {
            _data = new Dictionary<FileKey, CloudFileData>();
        }

        /// <summary>
        /// The entry is indexed by the FileKey it has at insertion; setting its FileKey afterwards
        /// does not move it to a new dictionary key.
        /// </summary>
        public void Add(CloudFileData fileData)
        {
            _data.Add(fileData.FileKey, fileData);
        }

        internal bool TryGetCloudFileData(FileKey key, out CloudFileData fileData)
        {
            return _data.TryGetValue(key, out fileData);
        }

        internal void Remove(FileKey key)
        {
            _data.Remove(key);
        }

        public IEnumerable<CloudFileData> GetCloudFiles()
        {
            return _data.Values.ToList();
        }
        internal bool Contains(FileKey key)
        {
            return _data.ContainsKey(key);
        }
    }

    public sealed record CloudFilesStorePaths(
        string ApplicationDataDirectory,
        string CloudDataDirectory,
        string DownloadedCloudFilesDirectory,
        string CloudFilesStorePath,
        string CloudFilesLockPath,
        string CloudFilesTempPath);
}
