/*
 * Runs one recovery pass over a data folder and then leaves the given documents open as unsaved
 * work. It builds the open-files and cloud-data store paths under the folder and creates a
 * RecoveryFilesManager and a CloudDataManager over them. It clears stale opened entries, then
 * claims, reports and removes each recoverable document from both stores. Each path after the
 * folder is registered as modified and given a cloud record. The program exits without removing
 * those entries, so on the next run this process is dead and they are listed as recoverable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MiraLor;
using MiraLor.Cloud.DataStorage;
using MiraLor.FileSystemInteractions;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace RecoveryExample
{
    /// <summary>
    /// Does the caller's part: recovers what earlier runs left in the data folder, then registers
    /// the documents given and exits without removing them, as a crashed instance would.
    /// </summary>
    public static class Program
    {
        private const string ApplicationName = "RecoveryExample";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: RecoveryExample <data folder> [document path ...]");
                return 1;
            }

            // GetFullPath makes every derived path absolute, so a relative folder argument names
            // the same store whatever the working directory later is.
            var dataFolder = Path.GetFullPath(args[0]);
            var openFilesDirectory = Path.Combine(dataFolder, "OpenFiles");
            var openFilesPaths = new OpenFilesStorePaths(
                dataFolder,
                openFilesDirectory,
                Path.Combine(openFilesDirectory, "OpenFiles.json"),
                Path.Combine(openFilesDirectory, "OpenFiles.lock"),
                Path.Combine(openFilesDirectory, "OpenFiles.tmp"));
            var cloudDataDirectory = Path.Combine(dataFolder, "CloudData");
            var cloudFilesPaths = new CloudFilesStorePaths(
                dataFolder,
                cloudDataDirectory,
                Path.Combine(cloudDataDirectory, "Downloads"),
                Path.Combine(cloudDataDirectory, "CloudFiles.json"),
                Path.Combine(cloudDataDirectory, "CloudFiles.lock"),
                Path.Combine(cloudDataDirectory, "CloudFiles.tmp"));

            var logger = new ConsoleLogger();
            // The two process callbacks let the manager tell whether the process recorded for an
            // entry is still alive; both go through FindProcess.
            var recoveryFilesManager = new RecoveryFilesManager(openFilesPaths, ApplicationName, false, logger, IsProcessRunning, FindProcess);
            var cloudDataManager = new CloudDataManager(cloudFilesPaths, logger);

            // Done before listing, so entries that dead processes only opened, together with their
            // temp folders, are gone and cannot show up below.
            recoveryFilesManager.ClearOpenedUnModifiedFiles();
            foreach (var recoverableFile in recoveryFilesManager.GetRecoverableFiles())
            {
                Console.WriteLine($"To recover: {recoverableFile.FileKey}, last access {recoverableFile.LastAccess}, temp folder {recoverableFile.TempDirectory}");
                // The claim result is only printed; the entry is removed from both stores below
                // whatever the result was.
                var claim = recoveryFilesManager.TryClaimForRecovery(recoverableFile.FileKey, false, out _);
                Console.WriteLine($"Claim: {claim}");
                Console.WriteLine($"Downloaded copy: {cloudDataManager.GetDownloadedFilePath(recoverableFile.FileKey)}");
                recoveryFilesManager.Remove(recoverableFile.FileKey);
                cloudDataManager.Remove(recoverableFile.FileKey);
            }

            // With only the folder given, no documents are registered; each later argument is made
            // absolute first, so its key matches the same file given by a relative path.
            foreach (var documentPath in args.Skip(1).Select(Path.GetFullPath))
            {
                var key = new LocalFileKey(documentPath);
                recoveryFilesManager.OpenOrRecover(key);
                // OpenOrRecover leaves a key that was not in the store in the Opening state;
                // moving it to OpenedModified is what makes it count as unsaved work once this
                // process has exited.
                recoveryFilesManager.ChangeState(key, FileState.OpenedModified);
                // The generated name is a fresh path in the downloads folder with the document's
                // extension; the document's file name and full path are stored as the cloud name
                // and cloud path.
                cloudDataManager.Add(key, cloudDataManager.GenerateFileName(Path.GetExtension(documentPath)), Path.GetFileName(documentPath), documentPath);
                Console.WriteLine($"Opened {key}, temp folder {recoveryFilesManager.GetTempDirectory(key)}");
            }

            return 0;
        }

        /// <summary>
        /// An id with no live process is not running.
        /// </summary>
        private static bool IsProcessRunning(int processId)
        {
            return FindProcess(processId) != null;
        }

        /// <summary>
        /// Returns null for an id with no live process.
        /// </summary>
        private static Process FindProcess(int processId)
        {
            // An id that GetProcessById rejects with ArgumentException, or whose lookup raises
            // InvalidOperationException, counts as no live process, the same as one that has
            // exited.
            try
            {
                var process = Process.GetProcessById(processId);
                // Returning null for an exited process keeps IsProcessRunning false for it.
                return process.HasExited ? null : process;
            }
            catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
