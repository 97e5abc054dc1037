/*
 * Keeps a persistent JSON store that maps each file key to a local downloaded copy and that file's
 * cloud name and cloud path. Lookups and changes both reload the whole store from disk on each
 * call. Lookups go through FindLocked, which parses the store with Load and runs a query delegate.
 * Changes go through ModifyLocked, which runs a mutating delegate and writes the result back
 * through a temp file. Both first call InitializeDataStore so the directories exist. Removing or
 * replacing an entry also deletes its downloaded file.
 */
using System.Diagnostics;
using System.Text.Json;
using QuareFen.Core.Contracts.Interfaces;
using MiraLor.Exceptions;
using MiraLor.FileSystemInteractions.XmlSerialization;
using MiraLor.Utils;

namespace MiraLor.Cloud.DataStorage;

public class CloudDataManager : ICloudDataManager
{
    private readonly CloudFilesStorePaths paths;
    private readonly ILogger logger;

    public CloudDataManager(CloudFilesStorePaths paths, ILogger logger)
    {
        this.paths = paths;
        this.logger = logger;
    }

    public string GenerateFileName(string withExtension)
    {
        // Guid text plus the extension exactly as given, so the caller supplies any dot: ".pdf"
        // yields "<guid>.pdf" inside the download directory.
        string uniqueName = Guid.NewGuid() + withExtension;
        return Path.Combine(paths.DownloadedCloudFilesDirectory, uniqueName);
    }

    public void Add(FileKey key, string downloadedFilePath, string cloudFileName, string cloudFilePath)
    {
        ModifyLocked(cloudFilesManager =>
        {
            var fileData = new XmlSerialization.CloudFileData(key, downloadedFilePath, cloudFileName, cloudFilePath);
            cloudFilesManager.Add(fileData);
            // Always returning true means the store file is rewritten on every Add.
            return true;
        });
    }

    public void RemoveAndAdd(FileKey key, string downloadedFilePath, string cloudFileName, string cloudFilePath)
    {
        ModifyLocked(cloudFilesManager =>
        {
            // Drops any existing entry for the key and deletes its downloaded file before adding,
            // so the new data replaces it; with no existing entry this is a plain add.
            RemoveCore(key, cloudFilesManager);
            var fileData = new XmlSerialization.CloudFileData(key, downloadedFilePath, cloudFileName, cloudFilePath);
            cloudFilesManager.Add(fileData);
            return true;
        });
    }

    public string? GetDownloadedFilePath(FileKey key)
    {
        return FindLocked(cloudFilesManager =>
        {
            // Null when the key is not in the store.
            return cloudFilesManager.TryGetCloudFileData(key, out var result) ? result.DownloadedFilePath : null;
        });
    }

    public string? GetCloudFileName(FileKey key)
    {
        return FindLocked(cloudFilesManager =>
        {
            return cloudFilesManager.TryGetCloudFileData(key, out var result) ? result.CloudFileName : null;
        });
    }

    public string? GetCloudFilePath(FileKey key)
    {
        return FindLocked(cloudFilesManager =>
        {
            return cloudFilesManager.TryGetCloudFileData(key, out var result) ? result.CloudFilePath : null;
        });
    }

    public void Remove(FileKey key)
    {
        ModifyLocked(cloudFilesManager =>
        {
            // Passing on RemoveCore's result means an unknown key leaves the store file unwritten.
            return RemoveCore(key, cloudFilesManager);
        });
    }

    public void ReplaceKey(FileKey oldKey, FileKey newKey)
    {
        ModifyLocked(cloudFilesManager =>
        {
            // The entry is taken out under the old key and added back under the new one so lookups
            // by newKey find it; the downloaded file is kept. An unknown oldKey returns false and
            // nothing is written.
            if (cloudFilesManager.TryGetCloudFileData(oldKey, out var cloudFile))
            {
                cloudFilesManager.Remove(oldKey);
                cloudFile.FileKey = newKey;
                cloudFilesManager.Add(cloudFile);
                return true;
            }
            return false;
        });
    }

    public void ReplaceKey(FileKey oldKey, FileKey newKey, string newFileName, string newFilePath)
    {
        ModifyLocked(cloudFilesManager =>
        {
            // Same as the two-argument overload, but the cloud name and path are also updated
            // while the downloaded path stays as it was.
            if (cloudFilesManager.TryGetCloudFileData(oldKey, out var cloudFile))
            {
                cloudFilesManager.Remove(oldKey);
                cloudFile.FileKey = newKey;
                cloudFile.CloudFileName = newFileName;
                cloudFile.CloudFilePath = newFilePath;
                cloudFilesManager.Add(cloudFile);
                return true;
            }
            return false;
        });
    }

    public bool ContainKey(FileKey key)
    {
        return FindLocked(cloudFilesManager =>
        {
            return cloudFilesManager.Contains(key);
        });
    }

    public void Clear()
    {
        // Errors are logged rather than thrown; the next lookup or change recreates the
        // directories through InitializeDataStore.
        try
        {
            Directory.Delete(paths.CloudDataDirectory, true);
        }
        catch(Exception e)
        {
            logger.LogError(e);
        }
    }

    private string InitializeDataStore()
    {
        // Runs before every store access, so the store works again after Clear has deleted the
        // directory.
        Directory.CreateDirectory(paths.ApplicationDataDirectory);
        Directory.CreateDirectory(paths.CloudDataDirectory);
        Directory.CreateDirectory(paths.DownloadedCloudFilesDirectory);

        return paths.CloudFilesStorePath;
    }

    private void DeleteFileSafely(string? downloadedFileName)
    {
        try
        {
            // Failures go only to debug output, so removing the entry from the store still
            // completes.
            File.Delete(downloadedFileName!);
        }
        catch (Exception ex)
        {
            Debug.Print("Cloud data storage cannot delete the file: {0}", ex);
        }
    }

    private T? FindLocked<T>(Func<CloudFilesManager, T?> func)
    {
        var cloudFilesPath = InitializeDataStore();
        using var readStream = StreamHelper.WaitForReadStream(cloudFilesPath, 50);
        // The delegate runs on a fresh copy loaded from disk, so its result reflects the store at
        // the moment of the call.
        var cloudFilesManager = Load(readStream);
        return func(cloudFilesManager);
    }

    /// <summary>
    /// Holds the lock file for the whole load-modify-write cycle, replace included, so no other
    /// writer loads the store or uses the temp file before the new content is in place. The new
    /// content goes to a temp file, which replaces the store once the store's own stream is
    /// closed. If the delegate returns false, nothing is written.
    /// </summary>
    private void ModifyLocked(Func<CloudFilesManager, bool> modify)
    {
        var cloudFilesPath = InitializeDataStore();
        using var storeLock = StreamHelper.WaitForReadWriteStream(paths.CloudFilesLockPath, 50);
        // The lock file is opened before the store, and both stay open until the method ends.
        using var readWriteStream = StreamHelper.WaitForReadWriteStream(cloudFilesPath, 50);
        var cloudFilesManager = Load(readWriteStream);
        if (!modify(cloudFilesManager))
        {
            return;
        }

        using (var writeStream = StreamHelper.WaitForWriteStream(paths.CloudFilesTempPath, 50))
        {
            CloudFilesJson.Write(writeStream, cloudFilesManager.GetCloudFiles().ToArray());
        }

        // Closes the store's stream before the replace, as the summary requires.
        readWriteStream.Dispose();

        StreamHelper.WaitToReplaceFile(paths.CloudFilesTempPath, cloudFilesPath, 50);
    }

    static CloudFilesManager Load(Stream stream)
    {
        // An empty store file yields an empty manager, because CloudFilesJson.Read returns no
        // entries for a zero-length stream.
        var result = new CloudFilesManager();
        // Only JSON and serialization errors are wrapped in OpenFilesManagerException; I/O errors
        // propagate unchanged.
        try
        {
            var cloudFileDatas = CloudFilesJson.Read(stream);
            foreach (var item in cloudFileDatas)
            {
                result.Add(item);
            }
        }
        catch (Exception e) when (e is JsonException or System.Runtime.Serialization.SerializationException)
        {
            throw new OpenFilesManagerException("Cloud files manager cannot be loaded!", e);
        }

        return result;
    }

    private bool RemoveCore(FileKey key, CloudFilesManager cloudFilesManager)
    {
        // Returns whether the key was found, which ModifyLocked uses to decide whether to write.
        if (cloudFilesManager.TryGetCloudFileData(key, out var result))
        {
            cloudFilesManager.Remove(key);
            DeleteFileSafely(result.DownloadedFilePath);
            return true;
        }

        return false;
    }

}
