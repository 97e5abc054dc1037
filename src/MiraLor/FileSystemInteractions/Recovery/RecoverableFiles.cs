using System.Collections.Generic;
using System.Globalization;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.FileSystemInteractions.Recovery
{
    /// <summary>
    /// Interpretation of the persisted open-files store: decides which entries point at
    /// documents that still need recovery.
    /// </summary>
    public static class RecoverableFiles
    {
        /// <summary>
        /// The format of the AccessDateTime entry field.
        /// </summary>
        public const string AccessDateTimeFormat = "yyyy-MM-dd HH-mm-ss";

        /// <summary>
        /// Whether a document state means the document must be recovered.
        /// </summary>
        public static bool IsRecoverableState(FileState? state)
        {
            // A null state never matches, so entries without a state are treated as not needing
            // recovery.
            return state == FileState.OpenedModified
                || state == FileState.OpenedModifiedWithCollaboration
                || state == FileState.Recover;
        }

        /// <summary>
        /// Collects the entries that still need recovery: well-formed, belonging to the given
        /// app, in a recoverable state and whose process is no longer running. The order of the
        /// store entries is preserved.
        /// </summary>
        public static IEnumerable<RecoverableFile> From(
            IEnumerable<OpenFile> openFiles,
            string applicationName,
            System.Func<int, bool> isProcessRunning)
        {
            // A null applicationName is allowed here; then no entry matches, because entries with
            // a null ApplicationName are already skipped.
            if (openFiles is null)
                throw new System.ArgumentNullException(nameof(openFiles));
            if (isProcessRunning is null)
                throw new System.ArgumentNullException(nameof(isProcessRunning));

            var recoverable = new List<RecoverableFile>();

            foreach (OpenFile entry in openFiles)
            {
                // Malformed entries are skipped instead of failing the whole load.
                if (entry is null || entry.FileKey is null || entry.ApplicationName is null)
                    continue;

                // Ordinal, case-sensitive comparison: "Writer" and "writer" are different apps.
                if (entry.ApplicationName != applicationName)
                    continue;

                if (!IsRecoverableState(entry.State))
                    continue;

                // A running process still owns the document, so its entry is left alone.
                if (isProcessRunning(entry.ProcessId))
                    continue;

                // The result is ignored on purpose: an unreadable time yields a null LastAccess,
                // not a skipped entry.
                TryParseAccessDateTime(entry.AccessDateTime, out System.DateTime? lastAccess);
                recoverable.Add(new RecoverableFile(
                    entry.FileKey, lastAccess, entry.TempDirectory, entry.ProcessId));
            }

            return recoverable;
        }

        /// <summary>
        /// Parses an AccessDateTime entry value; returns false when the value is missing or not
        /// in the accepted format.
        /// </summary>
        public static bool TryParseAccessDateTime(string value, out System.DateTime? dateTime)
        {
            // Example: "2024-03-05 14-07-09" parses to 5 March 2024, 14:07:09 with Kind
            // Unspecified.
            if (string.IsNullOrEmpty(value))
            {
                dateTime = null;
                return false;
            }

            if (System.DateTime.TryParseExact(
                value, AccessDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                out System.DateTime parsed))
            {
                dateTime = parsed;
                return true;
            }

            // Second try with the current culture, which can differ from the invariant one in
            // calendar and digits.
            if (System.DateTime.TryParseExact(
                value, AccessDateTimeFormat, CultureInfo.CurrentCulture, DateTimeStyles.None,
                out parsed))
            {
                dateTime = parsed;
                return true;
            }

            dateTime = null;
            return false;
        }
    }
}
