/*
 * Checks RecoveryFilesManager against a shared open-files store, where every manager built on the
 * same paths sees the others' entries. Entries carry a state, a process id and a temp folder, and
 * recovery is offered only for this application's unsaved work whose process is dead. The tests
 * cover claiming and releasing, OpenOrRecover, removal with its temp data, clearing stale entries
 * and orphan folders, finding other processes holding the same cloud document, and concurrent
 * adds. LiveProcessId and DeadProcessId serve as the ids of a running and an exited process.
 */
using System.Diagnostics;
using MiraLor.EventArguments;
using MiraLor.FileSystemInteractions;
using MiraLor.FileSystemInteractions.NewFileNameFormatters;
using MiraLor.FileSystemInteractions.XmlSerialization;
using Xunit;
using static MiraLor.Tests.TestStore;

namespace MiraLor.Tests
{
    public sealed class RecoveryFilesManagerTests : IDisposable
    {
        private readonly TestStore _store = new TestStore();
        /// <summary>
        /// Built from the same store as every other manager here, so it reads what they write.
        /// </summary>
        private readonly RecoveryFilesManager _manager;

        public RecoveryFilesManagerTests()
        {
            _manager = _store.NewManager();
        }

        public void Dispose() => _store.Dispose();

        [Fact]
        public void Add_TracksTheDocumentForEveryManagerOnTheFolder()
        {
            var key = new LocalFileKey("/docs/report.docx");

            // The third argument records the owning process; the checks below read it back.
            _manager.Add(key, FileState.Opened, LiveProcessId);

            Assert.True(_manager.Contains(key));
            Assert.Equal(FileState.Opened, _manager.GetState(key));
            Assert.Equal(LiveProcessId, _manager.GetProcessId(key));
            var tempDirectory = _manager.GetTempDirectory(key);
            Assert.True(Directory.Exists(tempDirectory));
            // The temp folder exists right after Add and sits directly inside the open-files
            // directory.
            Assert.Equal(_store.Paths.OpenFilesDirectory, Path.GetDirectoryName(tempDirectory));
            // A new manager on the same paths finds the key, so Add writes through to the store.
            Assert.True(_store.NewManager().Contains(key));
        }

        [Fact]
        public void ChangingAnEntry_IsKeptInTheStore()
        {
            var key = new LocalFileKey("/docs/report.docx");
            var other = new NewFileKey("Document 1");
            _manager.Add(key, FileState.Opened);
            _manager.Add(other, FileState.Opened);
            var stateChanges = 0;
            // Counts FileKeyStateChanged events; only the state change below should raise one.
            _manager.FileKeyStateChanged += (sender, args) => stateChanges++;

            _manager.ChangeState(key, FileState.OpenedModified);
            _manager.SetRealContentType(key, "application/msword");
            _manager.SetMappedFile(key, new MappedFile("account", "cloud-key"));
            var keyTemp = _manager.GetTempDirectory(key);
            var otherTemp = _manager.GetTempDirectory(other);
            _manager.SwapTempFolder(key, other);

            // One event for four changes: setting the content type, setting the mapped file and
            // swapping temp folders raise none.
            Assert.Equal(1, stateChanges);
            var reader = _store.NewManager();
            Assert.Equal(FileState.OpenedModified, reader.GetState(key));
            Assert.Equal("application/msword", reader.GetRealContentType(key));
            // The mapped file is checked through a lookup by the key's local path.
            Assert.Equal("cloud-key", reader.GetLocalKeyByPath(key.FilePath).MappedFile.FileKey);
            // SwapTempFolder exchanges the two entries' folders, and the reader sees the exchange.
            Assert.Equal(otherTemp, reader.GetTempDirectory(key));
            Assert.Equal(keyTemp, reader.GetTempDirectory(other));

            var savedAs = new LocalFileKey("/docs/saved.docx");
            // ReplaceKey moves the entry to the new key: the old key is gone, while the swapped
            // folder and the modified state stay with the entry.
            _manager.ReplaceKey(key, savedAs);

            Assert.False(reader.Contains(key));
            Assert.Equal(otherTemp, reader.GetTempDirectory(savedAs));
            Assert.Equal(FileState.OpenedModified, reader.GetState(savedAs));
        }

        [Fact]
        public void CreateAndAddNewFileKey_TakesTheFirstFreeName()
        {
            // The format string gets indexes from 1 upward and the first name not in the store is
            // taken: Document 1, then Document 2 once that is added.
            Assert.Equal("Document 1", _manager.CreateAndAddNewFileKey("Document {0}").FileName);
            Assert.Equal("Document 2", _manager.CreateAndAddNewFileKey("Document {0}").FileName);

            // A formatter builds names the same way: Sheet1, then Sheet2.
            Assert.Equal("Sheet1", _manager.CreateAndAddNewFileKey(new SheetNameFormatter()).FileName);
            Assert.Equal("Sheet2", _manager.CreateAndAddNewFileKey(new SheetNameFormatter()).FileName);
            // Entries made this way start in the Opening state.
            Assert.Equal(FileState.Opening, _manager.GetState(new NewFileKey("Sheet2")));
        }

        [Fact]
        public void RecoverableFiles_AreThisApplicationsUnsavedWorkOfDeadProcesses()
        {
            var modified = new NewFileKey("modified");
            var collaboration = new NewFileKey("collaboration");
            var recover = new NewFileKey("recover");
            // Dead-process entries in several states, plus a live one and one from another
            // application, so the list must filter by state, process and application at once.
            _manager.Add(modified, FileState.OpenedModified, DeadProcessId);
            _manager.Add(collaboration, FileState.OpenedModifiedWithCollaboration, DeadProcessId);
            _manager.Add(recover, FileState.Recover, DeadProcessId);
            _manager.Add(new NewFileKey("opened"), FileState.Opened, DeadProcessId);
            _manager.Add(new NewFileKey("live"), FileState.OpenedModified, LiveProcessId);
            var otherApplication = _store.NewManager("Sheets");
            otherApplication.Add(new NewFileKey("sheet"), FileState.OpenedModified, DeadProcessId);

            var recoverable = _manager.GetRecoverableFiles().ToList();

            // Only the OpenedModified, OpenedModifiedWithCollaboration and Recover entries of dead
            // processes in this application qualify, in the order added; the dead Opened entry,
            // the live entry and the Sheets entry are left out.
            Assert.Equal(new FileKey[] { modified, collaboration, recover }, recoverable.Select(file => file.FileKey));
            // Each recoverable entry has a LastAccess read from its stored access time.
            Assert.All(recoverable, file => Assert.NotNull(file.LastAccess));
            Assert.Equal(recoverable[0].TempDirectory, _manager.GetTempDirectory(modified));
            // GetListOfFilesForRecover lists the same keys in the same order, as the first item of
            // each tuple.
            Assert.Equal(recoverable.Select(file => file.FileKey), _manager.GetListOfFilesForRecover().Select(file => file.Item1));
            Assert.True(_manager.HasFilesForRecovery());
            // A manager for an application with no entries has nothing to recover even though the
            // store holds other applications' work.
            Assert.False(_store.NewManager("Slides").HasFilesForRecovery());
        }

        [Fact]
        public void TryClaimForRecovery_TakesOverADeadProcessesUnsavedWork()
        {
            var key = new LocalFileKey("/docs/report.docx");
            var heldByOther = new LocalFileKey("/docs/held.docx");
            _manager.Add(key, FileState.OpenedModified, DeadProcessId);
            _manager.Add(heldByOther, FileState.OpenedModified, LiveProcessId);

            // Claiming a dead process's modified entry sets it to Recover, records this process as
            // owner and returns the key as the saved key.
            Assert.Equal(RecoveryClaimResult.Claimed, _manager.TryClaimForRecovery(key, false, out var savedKey));
            Assert.Equal(key, savedKey);
            Assert.Equal(FileState.Recover, _manager.GetState(key));
            Assert.Equal(Environment.ProcessId, _manager.GetProcessId(key));
            // An entry whose recorded process is alive belongs to another instance and is not
            // taken.
            Assert.Equal(RecoveryClaimResult.ClaimedByOther, _manager.TryClaimForRecovery(heldByOther, false, out _));

            _manager.ReleaseRecoveryClaim(key);

            // Releasing puts the claimed entry back in OpenedModified.
            Assert.Equal(FileState.OpenedModified, _manager.GetState(key));
        }

        [Fact]
        public void TryClaimForRecovery_Rules()
        {
            var collaboration = new NewFileKey("collaboration");
            var opened = new NewFileKey("opened");
            _manager.Add(collaboration, FileState.OpenedModifiedWithCollaboration, DeadProcessId);
            _manager.Add(opened, FileState.Opened, DeadProcessId);

            // A key not in the store is not for recovery, and its saved key is null.
            Assert.Equal(RecoveryClaimResult.NotForRecovery, _manager.TryClaimForRecovery(new NewFileKey("missing"), false, out var savedKey));
            Assert.Null(savedKey);
            // A dead process's Opened entry has no unsaved work, so it cannot be claimed.
            Assert.Equal(RecoveryClaimResult.NotForRecovery, _manager.TryClaimForRecovery(opened, false, out _));
            // With the second argument true, the collaboration entry is refused and its state left
            // unchanged; with false, below, it is claimed.
            Assert.Equal(RecoveryClaimResult.NotForRecovery, _manager.TryClaimForRecovery(collaboration, true, out _));
            Assert.Equal(FileState.OpenedModifiedWithCollaboration, _manager.GetState(collaboration));

            Assert.Equal(RecoveryClaimResult.Claimed, _manager.TryClaimForRecovery(collaboration, false, out _));
            // A second claim by the same process is a warm re-open.
            Assert.Equal(RecoveryClaimResult.Claimed, _manager.TryClaimForRecovery(collaboration, false, out savedKey));
            Assert.Equal(collaboration, savedKey);

            // Another process's claim is not released.
            _manager.ChangeState(opened, FileState.OpenedModified);
            // A different manager adds an entry already in Recover and owned by a live process;
            // releasing it from here must leave it in Recover.
            _store.NewManager().Add(new NewFileKey("theirs"), FileState.Recover, LiveProcessId);
            _manager.ReleaseRecoveryClaim(new NewFileKey("theirs"));
            Assert.Equal(FileState.Recover, _manager.GetState(new NewFileKey("theirs")));
        }

        [Fact]
        public void OpenOrRecover_Rules()
        {
            var missing = new NewFileKey("missing");
            var modified = new NewFileKey("modified");
            var deadOpened = new NewFileKey("dead");
            var liveOpened = new NewFileKey("live");
            _manager.Add(modified, FileState.OpenedModified, DeadProcessId);
            _manager.Add(deadOpened, FileState.Opened, DeadProcessId);
            _manager.Add(liveOpened, FileState.Opened, LiveProcessId);

            // Three outcomes: an unknown key is added as Opening, an unsaved dead entry goes to
            // Recover, and a merely opened dead entry is reopened as Opening under this process.
            _manager.OpenOrRecover(missing);
            _manager.OpenOrRecover(modified);
            _manager.OpenOrRecover(deadOpened);

            Assert.Equal(FileState.Opening, _manager.GetState(missing));
            Assert.Equal(FileState.Recover, _manager.GetState(modified));
            Assert.Equal(FileState.Opening, _manager.GetState(deadOpened));
            Assert.Equal(Environment.ProcessId, _manager.GetProcessId(deadOpened));
            // An Opened entry still held by a live process is another instance's document, so
            // OpenOrRecover throws rather than taking it.
            Assert.Throws<RecoveryFilesMangerKeyAlreadyAddedException>(() => _manager.OpenOrRecover(liveOpened));
        }

        [Fact]
        public void Removing_DeletesTheEntriesAndTheirTempData()
        {
            var key = new LocalFileKey("/docs/report.docx");
            _manager.Add(key, FileState.OpenedModified, DeadProcessId);
            var tempDirectory = _manager.GetTempDirectory(key);
            // Writes a file inside the temp folder and a zip beside it named after the folder, so
            // Remove must delete both.
            File.WriteAllText(Path.Combine(tempDirectory, "content.xml"), "<doc/>");
            File.WriteAllText(tempDirectory + ".zip", "zip");
            var removed = new List<FileKey>();
            _manager.FileKeyRemoved += (sender, args) => removed.Add(args.RemovedKey);

            _manager.Remove(key);

            Assert.False(_manager.Contains(key));
            Assert.False(Directory.Exists(tempDirectory));
            Assert.False(File.Exists(tempDirectory + ".zip"));
            // FileKeyRemoved fires exactly once, carrying the removed key.
            Assert.Equal(new FileKey[] { key }, removed);

            var live = new NewFileKey("live");
            var dead = new NewFileKey("dead");
            _manager.Add(live, FileState.Opened, LiveProcessId);
            _manager.Add(dead, FileState.Opened, DeadProcessId);
            // RemoveIfNotUsed refuses an entry whose process is alive, throwing
            // InvalidOperationException and keeping it, but removes a dead one.
            Assert.Throws<InvalidOperationException>(() => _manager.RemoveIfNotUsed(live));
            Assert.True(_manager.Contains(live));
            _manager.RemoveIfNotUsed(dead);
            Assert.False(_manager.Contains(dead));

            var unsaved = new NewFileKey("unsaved");
            _manager.Add(unsaved, FileState.OpenedModified, DeadProcessId);
            // Clears the dead process's unsaved entry but keeps the live Opened one.
            _manager.ClearUnrecoveredFiles();
            Assert.False(_manager.Contains(unsaved));
            Assert.True(_manager.Contains(live));

            // Clear removes every entry, and no folder is left in the open-files directory.
            _manager.Clear();
            Assert.False(_manager.Contains(live));
            Assert.Empty(Directory.EnumerateDirectories(_store.Paths.OpenFilesDirectory));
        }

        [Fact]
        public void ClearOpenedUnModifiedFiles_DropsDeadOpenedEntriesAndOrphanFolders()
        {
            var opened = new NewFileKey("opened");
            var modified = new NewFileKey("modified");
            var liveOpened = new NewFileKey("live");
            _manager.Add(opened, FileState.Opened, DeadProcessId);
            _manager.Add(modified, FileState.OpenedModified, DeadProcessId);
            _manager.Add(liveOpened, FileState.Opened, LiveProcessId);
            // A folder in the open-files directory with no entry behind it.
            var orphan = Directory.CreateDirectory(Path.Combine(_store.Paths.OpenFilesDirectory, "orphan")).FullName;

            // A docked guest only deletes folders with no entry: the orphan goes, but the dead
            // process's Opened entry stays.
            _store.NewManager(isDockedGuest: true).ClearOpenedUnModifiedFiles();

            Assert.False(Directory.Exists(orphan));
            Assert.True(_manager.Contains(opened));

            var openedTemp = _manager.GetTempDirectory(opened);
            // A normal manager also drops dead processes' Opened entries with their folders; the
            // live Opened entry and the dead modified entry's folder stay.
            _manager.ClearOpenedUnModifiedFiles();

            Assert.False(_manager.Contains(opened));
            Assert.False(Directory.Exists(openedTemp));
            Assert.True(_manager.Contains(liveOpened));
            Assert.True(Directory.Exists(_manager.GetTempDirectory(modified)));
        }

        [Fact]
        public async Task ClearOpenedUnModifiedFiles_KeepsTheFolderOfAnEntryAddedWhileItLists()
        {
            var added = new NewFileKey("added meanwhile");
            var adding = Task.CompletedTask;
            // ListingManager runs the callback right after each store read, so the add below lands
            // between the clear's read and its deletion of folders.
            var lister = new ListingManager(_store);
            lister.AfterFindLocked = () =>
            {
                // A separate manager adds an entry and creates its folder while the clear is in
                // progress; the callback waits at most two seconds, so a blocked add cannot hang
                // the clear.
                adding = Task.Run(() => _store.NewManager().Add(added, FileState.Opened));
                adding.Wait(2000);
            };

            lister.ClearOpenedUnModifiedFiles();
            await adding;

            // The folder made after the listing was read must survive: the clear may not delete it
            // as an orphan on the strength of that earlier read.
            Assert.True(Directory.Exists(_manager.GetTempDirectory(added)));
        }

        [Fact]
        public void OtherInstances_AreSeenThroughTheirLiveProcesses()
        {
            var key = new CloudFileKey("me", "owner", "doc");
            _manager.Add(key, FileState.Opened, LiveProcessId);
            // CanSaveAs is false for a key held by a live process, and true for a free key, for
            // one added without a process id and for one held by a dead process.
            Assert.False(_manager.CanSaveAs(key));
            Assert.True(_manager.CanSaveAs(new NewFileKey("free")));
            _manager.Add(new NewFileKey("mine"), FileState.Opened);
            Assert.True(_manager.CanSaveAs(new NewFileKey("mine")));
            _manager.Add(new NewFileKey("dead"), FileState.Opened, DeadProcessId);
            Assert.True(_manager.CanSaveAs(new NewFileKey("dead")));

            // A real running process, so FindProcess can return a Process for its id; this needs a
            // sleep command on the path.
            using var other = Process.Start("sleep", "30");
            try
            {
                // Registers the new id as live for the store's process check.
                _store.LiveProcessIds.Add(other.Id);
                var cloudKey = new CloudFileKey("you", "owner", "doc");
                var mappedKey = new LocalFileKey("/docs/doc.docx", new MappedFile("owner", "doc"));
                _manager.Add(cloudKey, FileState.Opened, other.Id);
                _manager.Add(mappedKey, FileState.Opened, other.Id);
                _manager.Add(new CloudFileKey("you", "owner", "doc", "v2"), FileState.Opened, other.Id);
                _manager.Add(new LocalFileKey("/docs/plain.docx"), FileState.Opened, other.Id);
                _manager.Add(new CloudFileKey("you", "owner", "another"), FileState.Opened, other.Id);
                _manager.Add(new CloudFileKey("us", "owner", "doc"), FileState.Opened);
                _manager.Add(new CloudFileKey("them", "owner", "doc"), FileState.Opened, DeadProcessId);

                // Looks up the live processes holding the owner's doc file.
                var found = _manager.GetLatestOpenedFileVersionProcesses("owner", "doc").ToList();

                // The unversioned cloud key and the local key mapped to the same file match; the
                // versioned key, the unmapped local file, the other file, the entry without a
                // process id and the dead entry do not.
                Assert.Equal(new HashSet<FileKey> { cloudKey, mappedKey }, found.Select(item => item.key).ToHashSet());
                Assert.All(found, item => Assert.Equal(other.Id, item.process.Id));
            }
            finally
            {
                // Kills the sleep process even when an assertion fails, so it does not outlive the
                // test.
                other.Kill();
            }
        }

        [Fact]
        public void TwoManagers_AddingAtOnce_LoseNoKey()
        {
            var first = _store.NewManager();
            var second = _store.NewManager();

            // Twenty adds from each of two managers run in parallel on the same store.
            Parallel.For(0, 40, index => (index % 2 == 0 ? first : second).Add(new NewFileKey("Document " + index), FileState.Opened));

            // A third manager must find all forty keys, so no add overwrote another's write of the
            // store.
            Assert.All(Enumerable.Range(0, 40), index => Assert.True(_manager.Contains(new NewFileKey("Document " + index))));
        }

        /// <summary>
        /// A docked guest that runs a callback after each store read, between the read and what
        /// it does with it.
        /// </summary>
        private sealed class ListingManager : RecoveryFilesManager
        {
            /// <summary>
            /// Built as a docked guest with a process check that always reports running and a
            /// lookup that finds nothing.
            /// </summary>
            public ListingManager(TestStore store)
                : base(store.Paths, ApplicationName, true, store.Logger, _ => true, _ => null)
            {
            }

            public Action AfterFindLocked { get; set; }

            /// <summary>
            /// The base read runs and returns its result first; the callback runs only after that.
            /// </summary>
            protected override T FindLocked<T>(Func<OpenFilesManager, T> func)
            {
                var result = base.FindLocked(func);
                AfterFindLocked?.Invoke();
                return result;
            }
        }

        private sealed class SheetNameFormatter : IFileNameFormatter
        {
            /// <summary>
            /// Index 1 gives Sheet1.
            /// </summary>
            public string Format(int index) => "Sheet" + index;
        }
    }
}
