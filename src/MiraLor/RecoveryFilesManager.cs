/*
 * Keeps a record of which documents are open, in which process, in what state and with which
 * temporary folder, and uses it to decide what can be recovered after a crash. The record lives in
 * a JSON store on disk that is reloaded on every call: FindLocked gives read-only callbacks a
 * freshly loaded OpenFilesManager under a lock-file stream, and ModifyLocked does the same with a
 * read-write stream on the lock file and saves the result only when its callback returns true.
 * Public methods wrap small callbacks around these two helpers, so state is never cached between
 * calls. Ownership is decided by comparing stored process ids with the injected isProcessRunning
 * and findProcess delegates. Events are raised only after the lock has been released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using QuareFen.Core.Contracts.Interfaces;
using MiraLor.EventArguments;
using MiraLor.Exceptions;
using MiraLor.FileSystemInteractions;
using MiraLor.FileSystemInteractions.Loading;
using MiraLor.FileSystemInteractions.NewFileNameFormatters;
using MiraLor.FileSystemInteractions.Recovery;
using MiraLor.FileSystemInteractions.Saving;
using MiraLor.FileSystemInteractions.XmlSerialization;
using MiraLor.Utils;

namespace MiraLor
{
    public class RecoveryFilesManager : IRecoveryFilesManager
    {
        /// <summary>
        /// Passed as the retry argument when the store file and the temporary save file are opened.
        /// </summary>
        private const int MaxRetry = 5;

        private readonly OpenFilesStorePaths paths;
        private readonly string applicationName;
        private readonly bool isDockedGuest;
        private readonly ILogger logger;
        /// <summary>
        /// Decides whether a stored process id still belongs to a live process. A dead owner is
        /// what makes an entry a leftover that may be claimed or cleared.
        /// </summary>
        private readonly Func<int, bool> isProcessRunning;
        /// <summary>
        /// Maps a stored process id to a Process. Null results are skipped by
        /// GetLatestOpenedFileVersionProcesses.
        /// </summary>
        private readonly Func<int, Process> findProcess;

        public event EventHandler<FileKeyRemovedEventArgs> FileKeyRemoved;

        public event EventHandler FileKeyStateChanged;

        /// <summary>
        /// Only TryClaimForRecovery and ReleaseRecoveryClaim read the current id through this
        /// overridable method; the other methods call Process.GetCurrentProcess directly.
        /// </summary>
        protected virtual int GetCurrentProcessId() => Process.GetCurrentProcess().Id;

        public RecoveryFilesManager(OpenFilesStorePaths paths, string applicationName, bool isDockedGuest, ILogger logger, Func<int, bool> isProcessRunning, Func<int, Process> findProcess)
        {
            this.paths = paths;
            this.applicationName = applicationName;
            this.isDockedGuest = isDockedGuest;
            this.logger = logger;
            this.isProcessRunning = isProcessRunning;
            this.findProcess = findProcess;
        }

        /// <summary>
        /// Wipes every temporary folder and leaves an empty OpenFilesDirectory behind. This does
        /// not go through the store lock.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (Directory.Exists(paths.OpenFilesDirectory))
                {
                    // Attributes are reset before deleting, so read-only files do not stop the
                    // recursive delete.
                    ForceDeleteDirectory(paths.OpenFilesDirectory);
                }

                Directory.CreateDirectory(paths.OpenFilesDirectory);
            }
            catch (FileNotFoundException)
            {
                /* never mind, the file was cleared already. */
            }
            catch (Exception)
            {
                // Any other failure, including a partial delete, is reported as access denied for
                // the whole directory.
                throw new OpenFileManagerAccessDeniedException(paths.OpenFilesDirectory);
            }
        }

        /// <summary>
        /// Each new entry gets a fresh random temporary folder on disk, created inside the locked
        /// callback before the entry is saved.
        /// </summary>
        public void Add(FileKey key, FileState state, int procid)
        {
            ModifyLocked(openFilesManager =>
            {
                var entry = CreateEntry(key, state, procid);

                openFilesManager.Add(key, entry);

                return true;
            });
        }

        /// <summary>
        /// Drops the entry and its recovery data. FileKeyRemoved is raised only when an entry
        /// existed and the store was rewritten.
        /// </summary>
        public void Remove(FileKey key)
        {
            if (ModifyLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    // A failed data delete is only logged. The entry is still removed, so the
                    // folder becomes unreferenced and ClearUnusedFolders may delete it later.
                    if (!RecoveryTempData.TryDelete(entry.TempDirectory))
                    {
                        logger.LogError($"Unable to remove the recovery data at '{entry.TempDirectory}'.");
                    }

                    openFilesManager.Remove(key);
                    return true;
                }

                Console.WriteLine("Warning! Entry for " + key.ToString() + " was not found!");
                // Returning false makes ModifyLocked skip the write, and no event is raised.
                return false;
            }))
            {
                OnFileKeyRemoved(new FileKeyRemovedEventArgs(key));
            }
        }

        /// <summary>
        /// Like Remove, but it refuses to remove entries whose owning process is still alive.
        /// </summary>
        public void RemoveIfNotUsed(FileKey key)
        {
            if (ModifyLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    // The exception leaves the callback before anything is saved, so the store is
                    // unchanged and the caller sees the InvalidOperationException.
                    if (IsFileOpened(entry))
                        throw new InvalidOperationException(@"File is currently used by a process");

                    try
                    {
                        // Every delete failure is swallowed, so the entry is removed even if its
                        // folder survives.
                        ForceDeleteDirectory(entry.TempDirectory);
                    }
                    catch (DirectoryNotFoundException)
                    {
                        /* ignore */
                    }
                    catch (Exception)
                    {
                        /* ignore */
                    }

                    openFilesManager.Remove(key);
                    return true;
                }

                return false;
            }))
            {
                OnFileKeyRemoved(new FileKeyRemovedEventArgs(key));
            }
        }
        /// <summary>
        /// A plain Find lookup under the read lock. Unlike GetProcessIdCore, it does not match
        /// other keys for the same document.
        /// </summary>
        public bool Contains(FileKey key)
        {
            return FindLocked(openFilesManager =>
            {
                if (openFilesManager.Find(key) != null)
                {
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Re-keys an entry and keeps its temporary folder, state and process. Equal keys return
        /// early without touching the store.
        /// </summary>
        public void ReplaceKey(FileKey oldKey, FileKey newKey)
        {
            if (oldKey.Equals(newKey))
            {
                return;
            }

            ModifyLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(oldKey);
                if (entry != null)
                {
                    entry.FileKey = newKey;
                    entry.AccessDateTime = DateTimeNow();

                    // Remove and then Add under the new key, because the store is keyed by FileKey
                    // and changing entry.FileKey alone would leave it under the old key.
                    openFilesManager.Remove(oldKey);
                    openFilesManager.Add(newKey, entry);

                    return true;
                }
                else
                {
                    Console.WriteLine("Error! Entry for " + oldKey.ToString() + " was not found!");
                }

                return false;
            });
        }

        /// <summary>
        /// FileKeyStateChanged is raised after the call even when nothing was written, for example
        /// when the key is missing or the state did not change.
        /// </summary>
        public void ChangeState(FileKey key, FileState newState)
        {
            ModifyLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    if (entry.State == newState)
                    {
                        Console.WriteLine("Warning! Old state is the same as the new one.");
                        // Setting the same state again counts as no change, so the file is not
                        // rewritten.
                        return false;
                    }

                    entry.State = newState;
                    entry.AccessDateTime = DateTimeNow();
                    // Update the creating process only when the recovery process begins (changing state to Recover),
                    // if recovery failed, when revert back to Modified, the process will stay Recover.
                    if (newState == FileState.Recover)
                        entry.ProcessId = Process.GetCurrentProcess().Id;

                    return true;
                }
                else
                {
                    Console.WriteLine("Warning! Entry for " + key?.ToString() + " was not found!");
                }

                return false;
            });

            OnStateChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Writes, and refreshes the access time, only when the stored type actually differs.
        /// </summary>
        public void SetRealContentType(FileKey key, string type)
        {
            ModifyLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    if (entry.RealType != type)
                    {
                        entry.RealType = type;
                        entry.AccessDateTime = DateTimeNow();
                        return true;
                    }
                }
                else
                {
                    Console.WriteLine("Warning! Entry for " + key.ToString() + " was not found!");
                }

                return false;
            });
        }

        /// <summary>
        /// Returns null both for a missing entry and for an entry whose RealType was never set.
        /// </summary>
        public string GetRealContentType(FileKey key)
        {
            return FindLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    return entry.RealType;
                }

                return null;
            });
        }

        public FileState? GetState(FileKey key)
        {
            return FindLocked(openFilesManager =>
            {
                return GetStateCore(openFilesManager, key);
            });
        }

        /// <summary>
        /// Collects the temporary folder paths that the store still references. ClearUnusedFolders
        /// uses them to decide which folders to keep.
        /// </summary>
        private IEnumerable<string> ListTempFolders()
        {
            return FindLocked(openFilesManager =>
            {
                return openFilesManager.GetOpenFiles().Select(openFile => openFile.TempDirectory);
            });
        }

        /// <summary>
        /// Leftovers of this application: entries that were opened or being opened but never
        /// modified, whose owning process has died. ClearOpenedUnModifiedFiles discards them.
        /// </summary>
        private IEnumerable<OpenFile> GetListOfOpenedFiles()
        {
            return FindLocked(openFilesManager =>
            {
                return
                    openFilesManager.GetOpenFiles()
                        .Where(
                            openFile => (openFile.ApplicationName != null) && openFile.ApplicationName == applicationName &&
                                        (openFile.State == FileState.Opened || openFile.State == FileState.Opening) &&
                                        !isProcessRunning(openFile.ProcessId));
            });
        }

        /// <summary>
        /// Projects each recoverable file to its key and last access time. ToList runs the query
        /// right away, inside this call.
        /// </summary>
        public IEnumerable<Tuple<FileKey, DateTime?>> GetListOfFilesForRecover()
        {
            return GetRecoverableFiles().Select(recoverable => new Tuple<FileKey, DateTime?>(recoverable.FileKey, recoverable.LastAccess)).ToList();
        }

        /// <summary>
        /// The rules for what counts as recoverable live in RecoverableFiles.From. This method only
        /// supplies the loaded entries, the application name and the liveness check.
        /// </summary>
        public IEnumerable<RecoverableFile> GetRecoverableFiles()
        {
            return FindLocked(openFilesManager =>
                RecoverableFiles.From(openFilesManager.GetOpenFiles(), this.applicationName, isProcessRunning));
        }

        public bool HasFilesForRecovery()
        {
            return GetListOfFilesForRecover().Any();
        }

        /// <summary>
        /// Each Remove takes the lock separately, so removals are not atomic as a group, and each
        /// one raises FileKeyRemoved.
        /// </summary>
        public void ClearUnrecoveredFiles()
        {
            foreach (var openedFile in GetListOfFilesForRecover())
            {
                Remove(openedFile.Item1);
            }
        }

        /// <summary>
        /// Removes dead unmodified entries and then deletes orphaned folders. Any failure is logged
        /// as information and not thrown.
        /// </summary>
        public void ClearOpenedUnModifiedFiles()
        {
            try
            {
                // Docked guest window must not clear files.
                if (!isDockedGuest)
                {
                    foreach (var openedFile in GetListOfOpenedFiles())
                    {
                        Remove(openedFile.FileKey);
                    }
                }

                // Runs for docked guests too. It deletes only folders that no entry references.
                ClearUnusedFolders();
            }
            catch (Exception e)
            {
                logger.LogInfo($"Cannot clear opened unmodified files! : {e}");
            }
        }

        /// <summary>
        /// Returns null and logs when the key has no entry.
        /// </summary>
        public string GetTempDirectory(FileKey key)
        {
            return FindLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    return entry.TempDirectory;
                }

                logger.LogInfo($"Entry for key was not found : {key}");
                return null;
            });
        }

        /// <summary>
        /// Finds an entry of this application recorded under processId, and only while that process
        /// is not running. A live process id yields null.
        /// </summary>
        public FileKey GetFileKeyByProcessId(int processId)
        {
            return FindLocked(openFilesManager =>
            {
                var openFile = openFilesManager.GetOpenFiles()
                    .FirstOrDefault(openFile => openFile.ProcessId == processId &&
                           openFile.ApplicationName == applicationName &&
                           !isProcessRunning(processId));

                return openFile?.FileKey;
            });
        }

        /// <summary>
        /// Uses same-document matching and returns -1 when no entry matches.
        /// </summary>
        public int GetProcessId(FileKey key)
        {
            return FindLocked(openFilesManager =>
            {
                return GetProcessIdCore(openFilesManager, key);
            });
        }

        /// <summary>
        /// This is an iterator, so the store is read only when enumeration starts, not when the
        /// method is called.
        /// </summary>
        public IEnumerable<(FileKey key, Process process)> GetLatestOpenedFileVersionProcesses(string account, string key)
        {
            var matches = FindLocked(openFilesManager =>
            {
                var result = new List<(FileKey, int)>();
                foreach (var kvp in openFilesManager.GetAll())
                {
                    // && binds tighter than ||. A key matches either as a cloud key with the given
                    // account and key and no version, or as a local key whose mapped file has that
                    // account and key.
                    bool match = kvp.Key is CloudFileKey cloudFileKey
                        && cloudFileKey.FileId.Account == account
                        && cloudFileKey.FileId.FileKey == key
                        && string.IsNullOrEmpty(cloudFileKey.Version)
                        || kvp.Key is LocalFileKey localFileKey
                        && localFileKey.MappedFile != null
                        && localFileKey.MappedFile.Account == account
                        && localFileKey.MappedFile.FileKey == key;
                    if (!match)
                        continue;

                    result.Add((kvp.Key, kvp.Value.ProcessId));
                }
                // Only keys and process ids leave the locked section. Process lookups happen after
                // the lock is released.
                return result;
            });

            int currentProcessId = Process.GetCurrentProcess().Id;
            foreach (var (fileKey, processId) in matches)
            {
                var process = findProcess(processId);
                // Processes that cannot be found, and the current process itself, are left out.
                if (process != null && process.Id != currentProcessId)
                    yield return (fileKey, process);
            }
        }

        /// <summary>
        /// Decides whether this process may recover key, and if so marks the entry as Recover and
        /// owned by this process. savedKey receives the stored key when the claim succeeds, or when
        /// this process already owns the document.
        /// </summary>
        public RecoveryClaimResult TryClaimForRecovery(FileKey key, bool collaborationSupported, out FileKey savedKey)
        {
            FileKey foundedKey = null;
            var result = RecoveryClaimResult.NotForRecovery;

            int processId = GetCurrentProcessId();
            // A first pass runs under the read lock. It only evaluates the decision, because any
            // changes it makes to the loaded copy are thrown away.
            var claimed = FindLocked(openFilesManager =>
            {
                return ClaimForRecoveryCore(openFilesManager, key, collaborationSupported, processId, out foundedKey, out result);
            });

            bool changed = false;
            // Only when the first pass would take the entry is the decision made again under the
            // write lock, on freshly loaded data. The saved outcome and the out values then come
            // from this second pass.
            if (claimed)
            {
                changed = ModifyLocked(openFilesManager =>
                {
                    return ClaimForRecoveryCore(openFilesManager, key, collaborationSupported, processId, out foundedKey, out result);
                });
            }

            savedKey = foundedKey;

            // No event is raised when the entry was already ours, because that path returns false
            // and nothing was written.
            if (changed)
            {
                OnStateChanged(EventArgs.Empty);
            }

            if (result != RecoveryClaimResult.Claimed)
            {
                logger.LogInfo($"Recovery claim for {key}: {result}, pid {processId}");
            }

            return result;
        }

        /// <summary>
        /// Returns true only when it changed the entry, which tells ModifyLocked to save. The
        /// result code is reported separately through the out parameter.
        /// </summary>
        private bool ClaimForRecoveryCore(OpenFilesManager openFilesManager, FileKey key,
            bool collaborationSupported, int processId, out FileKey savedKey, out RecoveryClaimResult result)
        {
            bool returnValue = false;

            savedKey = null;
            result = RecoveryClaimResult.NotForRecovery;

            // -1 means no entry for the same document, and the result stays NotForRecovery.
            int recoveryProcessId = GetProcessIdCore(openFilesManager, key);

            if (recoveryProcessId >= 0)
            {
                var entry = openFilesManager.Find(key);
                if (recoveryProcessId == processId)
                {
                    // A warm re-open of a document we opened before in this process (e.g. the
                    // user closed and reopened it). The key tracks an earlier opening session
                    // of ours, so this is not a recovered file; claim it again without
                    // disturbing the existing recovery state.
                    savedKey = entry?.FileKey;
                    result = RecoveryClaimResult.Claimed;
                }
                else if (entry != null && isProcessRunning.Invoke(recoveryProcessId))
                {
                    result = RecoveryClaimResult.ClaimedByOther;
                }
                else
                {
                    FileState? state = GetStateCore(openFilesManager, key);
                    // Example: an entry in OpenedModified, left by dead process 1200 and seen by
                    // process 3400, becomes Recover owned by 3400 and the result is Claimed. An
                    // entry modified under collaboration is claimable only when collaboration is
                    // not supported. Any other state stays NotForRecovery.
                    if (state == FileState.OpenedModified || state == FileState.Recover ||
                        (!collaborationSupported &&
                         (state == FileState.OpenedModifiedWithCollaboration)))
                    {
                        entry.State = FileState.Recover;
                        entry.ProcessId = processId;
                        entry.AccessDateTime = DateTimeNow();

                        savedKey = entry.FileKey;
                        result = RecoveryClaimResult.Claimed;
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Undoes a claim made by this process, so the document becomes recoverable again. The
        /// event and the log entry appear only when the entry was actually reverted.
        /// </summary>
        public void ReleaseRecoveryClaim(FileKey key)
        {
            int processId = GetCurrentProcessId();
            if (ModifyLocked(openFilesManager =>
            {
                return ReleaseRecoveryClaimCore(openFilesManager, key, processId);
            }))
            {
                OnStateChanged(EventArgs.Empty);
                logger.LogInfo($"Recovery claim released for {key}, pid {processId}");
            }
        }

        private bool ReleaseRecoveryClaimCore(OpenFilesManager openFilesManager, FileKey key,
            int processId)
        {
            bool returnValue = false;

            var entry = openFilesManager.Find(key);
            if (entry != null)
            {
                // Only this process's own Recover claim is reverted. Claims held by other
                // processes are left alone.
                if (entry.State == FileState.Recover && entry.ProcessId == processId)
                {
                    entry.State = FileState.OpenedModified;
                    entry.AccessDateTime = DateTimeNow();
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Saving under this key is allowed when no process is recorded for it, when it belongs to
        /// this process, or when its owner is no longer running.
        /// </summary>
        public bool CanSaveAs(FileKey key)
        {
            int processId = GetProcessId(key);
            if (processId < 0 || Process.GetCurrentProcess().Id == processId)
            {
                return true;
            }

            if (isProcessRunning.Invoke(processId))
            {
                return false;
            }

            return true;
        }

        public void Add(FileKey key, FileState state)
        {
            Add(key, state, Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Registers the current process as the user of key. A modified entry becomes Recover, an
        /// unmodified one becomes Opening, and a missing one is created as Opening.
        /// </summary>
        public void OpenOrRecover(FileKey key)
        {
            int procid = Process.GetCurrentProcess().Id;

            ModifyLocked(openFilesManager =>
            {
                var entry = openFilesManager.Find(key);
                if (entry != null)
                {
                    // Modified entries are taken over without checking whether their current owner
                    // is alive.
                    if (entry.State == FileState.OpenedModified || entry.State == FileState.OpenedModifiedWithCollaboration)
                    {
                        entry.State = FileState.Recover;
                        entry.ProcessId = procid;
                    }
                    else
                    {
                        // Throwing inside the callback aborts the modification, so the store is
                        // not written.
                        if (isProcessRunning(entry.ProcessId))
                            throw new RecoveryFilesMangerKeyAlreadyAddedException("Key already existed!");

                        entry.State = FileState.Opening;
                        entry.ProcessId = procid;
                    }
                }
                else
                {
                    var newEntry = CreateEntry(key, FileState.Opening, procid);
                    openFilesManager.Add(key, newEntry);
                }

                return true;
            });
        }

        /// <summary>
        /// Tries names from the format string with counters 1, 2, 3 and so on until no entry for
        /// the same document exists. For example, "Doc{0}" yields "Doc1", or "Doc2" if "Doc1" is
        /// taken. The check and the add share one lock, so two processes cannot both pick the same
        /// name.
        /// </summary>
        public NewFileKey CreateAndAddNewFileKey(string fileNameFormat)
        {
            NewFileKey fileKey = null;

            ModifyLocked(openFilesManager =>
            {
                var count = 1;
                do
                {
                    var name = string.Format(fileNameFormat, count++);
                    fileKey = new NewFileKey(name);
                }
                while (GetProcessIdCore(openFilesManager, fileKey) != -1);

                AddToFilesManager(openFilesManager, fileKey);
                return true;
            });

            return fileKey;
        }

        /// <summary>
        /// The same numbering search as the overload above, with names produced by the formatter.
        /// </summary>
        public NewFileKey CreateAndAddNewFileKey(IFileNameFormatter formatter)
        {
            NewFileKey fileKey = null;

            ModifyLocked(openFilesManager =>
            {
                var count = 1;
                do
                {
                    var name = formatter.Format(count++);
                    fileKey = new NewFileKey(name);
                }
                while (GetProcessIdCore(openFilesManager, fileKey) != -1);

                AddToFilesManager(openFilesManager, fileKey);
                return true;
            });

            return fileKey;
        }

        /// <summary>
        /// Adds an Opening entry owned by the current process. It does not check whether the key is
        /// already present.
        /// </summary>
        public void AddKey(FileKey key)
        {
            ModifyLocked(openFilesManager =>
            {
                AddToFilesManager(openFilesManager, key);
                return true;
            });
        }

        /// <summary>
        /// Clears attributes on the root and on every nested entry first, because Directory.Delete
        /// fails on read-only items. Attribute failures are ignored, but the final recursive delete
        /// may still throw.
        /// </summary>
        private void ForceDeleteDirectory(string path)
        {
            var directory = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };

            foreach (var info in directory.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                try
                {
                    info.Attributes = FileAttributes.Normal;
                }
                catch
                {
                    /* ignore */
                }
            }
            directory.Delete(true);
        }

        /// <summary>
        /// Exchanges the temporary folders of two existing entries. Nothing is written when either
        /// key is missing.
        /// </summary>
        public void SwapTempFolder(FileKey from, FileKey to)
        {
            ModifyLocked(openFilesManager =>
            {
                var fromEntry = openFilesManager.Find(from);
                var toEntry = openFilesManager.Find(to);
                if (fromEntry != null && toEntry != null)
                {
                    var oldTemp = toEntry.TempDirectory;
                    toEntry.TempDirectory = fromEntry.TempDirectory;
                    fromEntry.TempDirectory = oldTemp;
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Compares paths with exact, case-sensitive string equality.
        /// </summary>
        public LocalFileKey GetLocalKeyByPath(string path)
        {
            return FindLocked(openFilesManager =>
            {
                return openFilesManager
                    .GetKeys()
                    .OfType<LocalFileKey>()
                    .FirstOrDefault(lfk => lfk.FilePath == path);
            });
        }

        /// <summary>
        /// The key object inside the loaded entry is modified and then saved with the store, so the
        /// mapping persists. It applies only when the stored key is a LocalFileKey.
        /// </summary>
        public void SetMappedFile(LocalFileKey key, MappedFile mappedFile)
        {
            ModifyLocked(openFilesManager =>
            {
                var fileKey = openFilesManager.Find(key)?.FileKey as LocalFileKey;

                if (fileKey != null)
                {
                    // No need to find the proper instance, because it is kept by a reference.
                    fileKey.MappedFile = mappedFile;
                    return true;
                }

                return false;
            });
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            FileKeyStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Deletes folders under OpenFilesDirectory that no entry references. Paths are compared
        /// without regard to case, and every error is swallowed.
        /// </summary>
        private void ClearUnusedFolders()
        {
            try
            {
                // The shared lock is held until the scan ends, so no instance can add an entry, and
                // create its folder, between the read of the store and the deletes.
                InitializeDataStore();
                // This stream is held until the method returns, around both the read of the store
                // and the deletes.
                using var storeLock = StreamHelper.WaitForReadStream(paths.OpenFilesLockPath, 50);
                var tempFolders = ListTempFolders();
                if (Directory.Exists(paths.OpenFilesDirectory))
                {
                    foreach (var dir in Directory.EnumerateDirectories(paths.OpenFilesDirectory))
                    {
                        if (!tempFolders.Contains(dir, StringComparer.OrdinalIgnoreCase))
                        {
                            try
                            {
                                ForceDeleteDirectory(dir);
                            }
                            catch
                            {
                                /* ignore */
                            }
                        }
                    }
                }
            }
            catch
            {
                /* ignore */
            }
        }

        private string CreateTemporaryDirectory()
        {
            // Path.GetRandomFileName gives each entry its own folder name, so entries do not share
            // folders.
            var path = Path.Combine(paths.OpenFilesDirectory, Path.GetRandomFileName());

            if (Directory.CreateDirectory(path).Exists)
            {
                return path;
            }

            throw new OpenFileManagerAccessDeniedException(paths.OpenFilesDirectory);
        }

        /// <summary>
        /// Callers get a fresh copy loaded from disk. Changes made to it in func are never saved.
        /// </summary>
        protected virtual T FindLocked<T>(Func<OpenFilesManager, T> func)
        {
            var fileName = InitializeDataStore();
            using (StreamHelper.WaitForReadStream(paths.OpenFilesLockPath, 50))
            using (var oldReadFileStream = StreamHelper.WaitForReadStream(fileName, MaxRetry))
            {
                var loader = new OpenFilesJsonLoader(oldReadFileStream);

                var openFilesManager = new OpenFilesManager();
                try
                {
                    openFilesManager.Load(loader);
                }
                catch (Exception exception) when (exception is JsonException || exception is SerializationException)
                {
                    // Only JSON and serialization failures are wrapped as
                    // OpenFilesManagerException; I/O errors pass through unchanged.
                    throw new OpenFilesManagerException("OFM cannot be loaded!", exception);
                }

                return func(openFilesManager);
            }
        }

        /// <summary>
        /// The lock-file stream is held across load, modify and save, so read-modify-write
        /// sequences from different callers do not interleave. A false return from modify skips the
        /// write, and this method returns false.
        /// </summary>
        protected virtual bool ModifyLocked(Func<OpenFilesManager, bool> modify)
        {
            var fileName = InitializeDataStore();
            using (StreamHelper.WaitForReadWriteStream(paths.OpenFilesLockPath, 50))
            {
                var openFilesManager = new OpenFilesManager();
                // The read stream on the store is closed before the save, so the replace that
                // follows is not blocked by this process's own handle.
                using (var oldReadFileStream = StreamHelper.WaitForReadStream(fileName, MaxRetry))
                {
                    var loader = new OpenFilesJsonLoader(oldReadFileStream);
                    try
                    {
                        openFilesManager.Load(loader);
                    }
                    catch (Exception exception) when (exception is JsonException || exception is SerializationException)
                    {
                        throw new OpenFilesManagerException("OFM cannot be loaded!", exception);
                    }
                }

                if (modify(openFilesManager))
                {
                    // Data is written to a separate temporary file first, so a failed save leaves
                    // the existing store intact.
                    using (var tempStream = StreamHelper.WaitForWriteStream(paths.OpenFilesTempPath, MaxRetry))
                    {
                        var saver = new OpenFilesJsonSaver(tempStream);
                        openFilesManager.Save(saver);
                    }

                    //atomic file replacing
                    StreamHelper.WaitToReplaceFile(paths.OpenFilesTempPath, fileName, 50);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes sure both directories exist before any stream is opened, and returns the store
        /// path.
        /// </summary>
        private string InitializeDataStore()
        {
            Directory.CreateDirectory(paths.ApplicationDataDirectory);
            Directory.CreateDirectory(paths.OpenFilesDirectory);

            return paths.OpenFilesStorePath;
        }

        /// <summary>
        /// Uses the invariant culture and the shared format from RecoverableFiles, so every process
        /// writes timestamps the same way and they can be parsed later.
        /// </summary>
        private string DateTimeNow()
        {
            return DateTimeToString(DateTime.Now, CultureInfo.InvariantCulture);
        }

        private string DateTimeToString(DateTime dt, IFormatProvider formatProvider)
        {
            return dt.ToString(RecoverableFiles.AccessDateTimeFormat, formatProvider);
        }

        /// <summary>
        /// The sender is the type object, not this instance, and exceptions thrown by handlers are
        /// swallowed.
        /// </summary>
        private void OnFileKeyRemoved(FileKeyRemovedEventArgs args)
        {
            try
            {
                if (FileKeyRemoved != null)
                {
                    FileKeyRemoved(typeof(RecoveryFilesManager), args);
                }
            }
            catch
            {
                /* ignore */
            }
        }

        /// <summary>
        /// The temporary directory is created on disk here, before the entry is added to the store.
        /// </summary>
        private OpenFile CreateEntry(FileKey key, FileState state, int procid)
        {
            var tempDir = CreateTemporaryDirectory();
            return new OpenFile
            {
                FileKey = key,
                TempDirectory = tempDir,
                ProcessId = procid,
                State = state,
                AccessDateTime = DateTimeNow(),
                ApplicationName = applicationName
            };
        }

        /// <summary>
        /// Matches by FindSameDocument rather than by exact key. The numbering loops and the claim
        /// logic rely on -1 meaning that nothing matched.
        /// </summary>
        private int GetProcessIdCore(OpenFilesManager openFileManager, FileKey key)
        {
            OpenFile openFile = openFileManager.FindSameDocument(key);
            if (openFile != null)
            {
                return openFile.ProcessId;
            }

            return -1;
        }

        private void AddToFilesManager(OpenFilesManager openFilesManager, FileKey fileKey)
        {
            int procid = Process.GetCurrentProcess().Id;
            var entry = CreateEntry(fileKey, FileState.Opening, procid);
            openFilesManager.Add(fileKey, entry);
        }

        private bool IsFileOpened(OpenFile openFile)
        {
            return isProcessRunning(openFile.ProcessId);
        }

        /// <summary>
        /// Returns null when there is no entry for the exact key, which lets callers tell a missing
        /// entry apart from any state.
        /// </summary>
        private FileState? GetStateCore(OpenFilesManager openFilesManager, FileKey key)
        {
            var entry = openFilesManager.Find(key);
            if (entry != null)
            {
                return entry.State;
            }

            return null;
        }
    }
}
