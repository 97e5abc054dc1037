/*
 * Removes the temp data left for a recoverable entry, which is the directory itself and a sibling
 * file with the same path plus a .zip suffix, and reports whether both went away. Failures are
 * swallowed and turned into false rather than thrown.
 */
using System;
using System.IO;

namespace MiraLor.FileSystemInteractions.Recovery
{
    /// <summary>
    /// Cleanup of the temp data of a recoverable file entry: the temp directory and the
    /// zip file beside it.
    /// </summary>
    public static class RecoveryTempData
    {
        public static bool TryDelete(string tempDirectory)
        {
            // No directory recorded means there is nothing to clean, which counts as success.
            if (string.IsNullOrEmpty(tempDirectory))
                return true;

            bool deleted = TryDeleteDirectory(tempDirectory);

            // Uses &= rather than && so the zip is still attempted after the directory fails; for
            // "C:\t\doc" it removes "C:\t\doc.zip".
            deleted &= TryDeleteFile(tempDirectory + ".zip");

            return deleted;
        }

        private static bool TryDeleteDirectory(string path)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                if (!directoryInfo.Exists)
                    return true;

                // Clear read-only attributes so that the directory can be deleted.
                directoryInfo.Attributes = FileAttributes.Normal;

                foreach (FileSystemInfo info in directoryInfo.GetFileSystemInfos(
                    "*", SearchOption.AllDirectories))
                {
                    // The per-entry try means one entry whose attributes can't be reset doesn't
                    // stop the rest; the recursive Delete below then reports any failure.
                    try
                    {
                        info.Attributes = FileAttributes.Normal;
                    }
                    catch (Exception)
                    {
                    }
                }

                directoryInfo.Delete(true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
