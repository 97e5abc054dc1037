/*
 * Provides an isolated fixture for store tests: a random folder under the temp directory holding
 * the open-files and cloud store paths, a logger that collects every message, and factories for
 * RecoveryFilesManager and CloudDataManager bound to them. Process liveness is faked: an id counts
 * as live only when it is in LiveProcessIds, and FindProcess resolves only those ids. Dispose
 * removes the folder along with everything the managers wrote.
 */
using System.Diagnostics;
using MiraLor;
using MiraLor.Cloud.DataStorage;
using MiraLor.FileSystemInteractions;
using QuareFen.Core.Contracts.Interfaces;

namespace MiraLor.Tests
{
    /// <summary>
    /// A temporary data folder with the caller's part: a logger and process checks over a set of
    /// live process ids.
    /// </summary>
    public sealed class TestStore : IDisposable
    {
        public const string ApplicationName = "Writer";
        /// <summary>
        /// Only LiveProcessId goes into LiveProcessIds, so the liveness check calls DeadProcessId
        /// dead and LiveProcessId alive, whatever the operating system reports.
        /// </summary>
        public const int DeadProcessId = 999_999_001;
        public const int LiveProcessId = 999_999_002;

        public TestStore()
        {
            Folder = Path.Combine(Path.GetTempPath(), "MiraLorTests", Path.GetRandomFileName());
            var openFilesDirectory = Path.Combine(Folder, "OpenFiles");
            Paths = new OpenFilesStorePaths(Folder, openFilesDirectory, Path.Combine(openFilesDirectory, "store.json"),
                Path.Combine(openFilesDirectory, "store.lock"), Path.Combine(openFilesDirectory, "store.tmp"));
            var cloudDataDirectory = Path.Combine(Folder, "Cloud");
            CloudPaths = new CloudFilesStorePaths(Folder, cloudDataDirectory, Path.Combine(cloudDataDirectory, "Downloads"),
                Path.Combine(cloudDataDirectory, "cloud.json"), Path.Combine(cloudDataDirectory, "cloud.lock"),
                Path.Combine(cloudDataDirectory, "cloud.tmp"));
            // The runner's own id is listed so the current process counts as live and FindProcess
            // can return a real Process for it.
            LiveProcessIds = new HashSet<int> { LiveProcessId, Environment.ProcessId };
        }

        public string Folder { get; }

        public OpenFilesStorePaths Paths { get; }

        public CloudFilesStorePaths CloudPaths { get; }

        public HashSet<int> LiveProcessIds { get; }

        public TestLogger Logger { get; } = new TestLogger();

        public RecoveryFilesManager NewManager(string applicationName = ApplicationName, bool isDockedGuest = false)
        {
            return new RecoveryFilesManager(Paths, applicationName, isDockedGuest, Logger,
                processId => LiveProcessIds.Contains(processId), FindProcess);
        }

        public CloudDataManager NewCloudManager()
        {
            return new CloudDataManager(CloudPaths, Logger);
        }

        /// <summary>
        /// Resolves the live ids that name a real process.
        /// </summary>
        private Process FindProcess(int processId)
        {
            try
            {
                // Ids outside the set give null without asking the operating system;
                // GetProcessById throws ArgumentException when no process has the id, so a listed
                // id with no real process also gives null.
                return LiveProcessIds.Contains(processId) ? Process.GetProcessById(processId) : null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            // Directory.Delete throws on a missing folder, which happens when no manager wrote
            // anything.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }

    public sealed class TestLogger : ILogger
    {
        public List<string> Messages { get; } = new List<string>();

        public void LogInfo(string message) => Messages.Add(message);

        public void LogError(string message) => Messages.Add(message);

        public void LogError(Exception exception) => Messages.Add(exception.ToString());
    }
}
