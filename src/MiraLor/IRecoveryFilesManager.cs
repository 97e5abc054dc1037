using System;
using System.Collections.Generic;
using MiraLor.EventArguments;
using MiraLor.FileSystemInteractions.NewFileNameFormatters;
using MiraLor.FileSystemInteractions.Recovery;
using MiraLor.FileSystemInteractions.XmlSerialization;
using System.Diagnostics;

namespace MiraLor
{
    /// <summary>
    /// The numeric values are explicit, so they may be stored. Keep them stable.
    /// </summary>
    public enum FileState
    {
        Opening = 0,
        Opened = 1,
        OpenedModified = 2,
        Recover = 3,
        OpenedModifiedWithCollaboration = 4
    }

    /// <summary>
    /// Tracks open files by FileKey with a state and process id, so that work left open after a
    /// crash can be recovered.
    /// </summary>
    public interface IRecoveryFilesManager
    {
        event EventHandler<FileKeyRemovedEventArgs>? FileKeyRemoved;
        event EventHandler? FileKeyStateChanged;

        /// <summary>
        /// Links the key to the process that has the file open.
        /// </summary>
        void Add(FileKey key, FileState state, int procid);
        void Add(FileKey key, FileState state);
        void AddKey(FileKey key);
        /// <summary>
        /// Opens the file, or recovers it if it is marked for recovery.
        /// </summary>
        void OpenOrRecover(FileKey key);
        bool CanSaveAs(FileKey key);
        void ChangeState(FileKey key, FileState newState);
        void Clear();
        /// <summary>
        /// Clears files that were opened but not modified, which leaves nothing to recover for
        /// them.
        /// </summary>
        void ClearOpenedUnModifiedFiles();
        void ClearUnrecoveredFiles();
        /// <summary>
        /// Returns true if the given key is available in the recovery manager.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool Contains(FileKey key);
        /// <summary>
        /// Creates a key for an unsaved document and registers it, with the name built from the
        /// format or the formatter.
        /// </summary>
        NewFileKey CreateAndAddNewFileKey(string fileNameFormat);
        NewFileKey CreateAndAddNewFileKey(IFileNameFormatter formatter);
        /// <summary>
        /// Returns null if no key is linked to the process.
        /// </summary>
        FileKey? GetFileKeyByProcessId(int processId);
        /// <summary>
        /// Returns each key together with the process that has its latest version open.
        /// </summary>
        IEnumerable<(FileKey key, Process process)> GetLatestOpenedFileVersionProcesses(string? account, string key);
        IEnumerable<Tuple<FileKey, DateTime?>> GetListOfFilesForRecover();
        IEnumerable<RecoverableFile> GetRecoverableFiles();
        bool HasFilesForRecovery();
        LocalFileKey GetLocalKeyByPath(string path);
        /// <summary>
        /// Returns the process id that was stored with the key.
        /// </summary>
        int GetProcessId(FileKey key);
        /// <summary>
        /// iOS only: returns the original content type of a converted file, or null.
        /// </summary>
        string? GetRealContentType(FileKey key);
        FileState? GetState(FileKey key);
        string? GetTempDirectory(FileKey key);

        /// <summary>
        /// Removes the given key from the recovery manager.
        /// It doesn't remove the file from disk.
        /// </summary>
        /// <param name="key"></param>
        void Remove(FileKey key);
        /// <summary>
        /// Removes the key only when the file is not in use.
        /// </summary>
        void RemoveIfNotUsed(FileKey key);
        /// <summary>
        /// Moves the tracked entry from the old key to the new one, for example after Save As.
        /// </summary>
        void ReplaceKey(FileKey oldKey, FileKey newKey);
        void SetMappedFile(LocalFileKey key, MappedFile mappedFile);
        /// <summary>
        /// iOS only: stores the original content type for a converted file.
        /// </summary>
        void SetRealContentType(FileKey key, string type);

        /// <summary>
        /// Atomically checks if a file is marked for recovery and, if so, transitions it
        /// from Recover to Opened state. Prevents TOCTOU race on concurrent recovery cover taps.
        /// </summary>
        /// <param name="key">The file key to claim for recovery.</param>
        /// <param name="collaborationSupported">Whether the module supports collaborative editing,
        /// determining whether Opened or OpenedModifiedWithCollaboration is used.</param>
        /// <param name="savedKey">The currently saved FileKey, or null for new/unsaved files.</param>
        /// <returns>Whether the file was marked for recovery and how the result is handled.</returns>
        RecoveryClaimResult TryClaimForRecovery(FileKey key, bool collaborationSupported, out FileKey savedKey);

        /// <summary>
        /// Releases a claimed recovery file back to Recover state, used when opening the file fails.
        /// </summary>
        /// <param name="key">The file key to release back to recovery state.</param>
        void ReleaseRecoveryClaim(FileKey key);

        /// <summary>
        /// Moves the temp folder from one key to another.
        /// </summary>
        void SwapTempFolder(FileKey from, FileKey to);
    }

    /// <summary>
    /// Result of TryClaimForRecovery. Opening from recovery continues only on Claimed.
    /// </summary>
    public enum RecoveryClaimResult
    {
        /// <summary>File is not marked for recovery; no claim needed.</summary>
        NotForRecovery,
        /// <summary>File was in Recover state and is now claimed (state updated to Opened).</summary>
        Claimed,
        /// <summary>Another thread already claimed this file.</summary>
        ClaimedByOther
    }
}
