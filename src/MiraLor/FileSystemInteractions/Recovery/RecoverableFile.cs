using System;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.FileSystemInteractions.Recovery
{
    /// <summary>
    /// One open-files-store entry that represents a document that may need recovery.
    /// </summary>
    public sealed class RecoverableFile
    {
        /// <summary>
        /// Only the key is required; a missing access time or temp directory is allowed because
        /// entries from the store may lack them.
        /// </summary>
        public RecoverableFile(
            FileKey fileKey,
            DateTime? lastAccess,
            string tempDirectory,
            int processId)
        {
            FileKey = fileKey ?? throw new ArgumentNullException(nameof(fileKey));
            LastAccess = lastAccess;
            TempDirectory = tempDirectory;
            ProcessId = processId;
        }

        /// <summary>
        /// The key of the document.
        /// </summary>
        public FileKey FileKey { get; }

        /// <summary>
        /// When the document was last accessed; null when missing.
        /// </summary>
        public DateTime? LastAccess { get; }

        /// <summary>
        /// The temp directory of the document; may be null.
        /// </summary>
        public string TempDirectory { get; }

        /// <summary>
        /// The identifier of the process that had the document open.
        /// </summary>
        public int ProcessId { get; }
    }
}
