/*
 * Declares a store of entries keyed by FileKey, each carrying a downloaded file path, a cloud file
 * name and a cloud file path, with a lookup per field, key replacement and a name generator that
 * takes an extension argument.
 */
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.Cloud.DataStorage
{
    public interface ICloudDataManager
    {
        void Add(FileKey key, string downloadedFilePath, string cloudFileName, string cloudFilePath);
        void Clear();
        bool ContainKey(FileKey key);
        string GenerateFileName(string withExtension);
        string GetCloudFileName(FileKey key);
        string GetCloudFilePath(FileKey key);
        string GetDownloadedFilePath(FileKey key);
        void Remove(FileKey key);
        void RemoveAndAdd(FileKey key, string downloadedFilePath, string cloudFileName, string cloudFilePath);
        void ReplaceKey(FileKey oldKey, FileKey newKey);
        void ReplaceKey(FileKey oldKey, FileKey newKey, string newFileName, string newFilePath);
    }
}
