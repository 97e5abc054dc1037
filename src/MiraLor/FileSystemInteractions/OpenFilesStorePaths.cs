namespace MiraLor.FileSystemInteractions
{
    /// <summary>
    /// Paths used for the open files store and recovery storage.
    /// </summary>
    public sealed record OpenFilesStorePaths
    {
        /// <summary>
        /// Parameter names match the property names so the record reads like a positional record;
        /// nothing here checks for null or validates the paths.
        /// </summary>
        public OpenFilesStorePaths(
            string ApplicationDataDirectory,
            string OpenFilesDirectory,
            string OpenFilesStorePath,
            string OpenFilesLockPath,
            string OpenFilesTempPath)
        {
            this.ApplicationDataDirectory = ApplicationDataDirectory;
            this.OpenFilesDirectory = OpenFilesDirectory;
            this.OpenFilesStorePath = OpenFilesStorePath;
            this.OpenFilesLockPath = OpenFilesLockPath;
            this.OpenFilesTempPath = OpenFilesTempPath;
        }

        /// <summary>
        /// The application data directory.
        /// </summary>
        public string ApplicationDataDirectory { get; init; }

        /// <summary>
        /// The folder that contains the persisted open-files store.
        /// </summary>
        public string OpenFilesDirectory { get; init; }

        /// <summary>
        /// The persisted open files store.
        /// </summary>
        public string OpenFilesStorePath { get; init; }

        /// <summary>
        /// The lock file of the open files store.
        /// </summary>
        public string OpenFilesLockPath { get; init; }

        /// <summary>
        /// The temporary file of the open files store.
        /// </summary>
        public string OpenFilesTempPath { get; init; }

        /// <summary>
        /// Lets callers write var (appData, dir, store, lockPath, temp) = paths; the out order
        /// matches the constructor order, so keep both in step.
        /// </summary>
        public void Deconstruct(
            out string ApplicationDataDirectory,
            out string OpenFilesDirectory,
            out string OpenFilesStorePath,
            out string OpenFilesLockPath,
            out string OpenFilesTempPath)
        {
            ApplicationDataDirectory = this.ApplicationDataDirectory;
            OpenFilesDirectory = this.OpenFilesDirectory;
            OpenFilesStorePath = this.OpenFilesStorePath;
            OpenFilesLockPath = this.OpenFilesLockPath;
            OpenFilesTempPath = this.OpenFilesTempPath;
        }
    }
}
