/*
 * Checks CloudDataManager's record store: generated download names, records read back by a second
 * manager on the same folder, key replacement, removal that deletes the downloaded copy, and Clear
 * removing the whole cloud data directory. A second test checks that Add waits while another
 * handle holds the store's lock file. Each test class instance gets its own TestStore, disposed
 * after the test.
 */
using MiraLor.FileSystemInteractions.XmlSerialization;
using Xunit;

namespace MiraLor.Tests
{
    public sealed class CloudDataManagerTests : IDisposable
    {
        private readonly TestStore _store = new TestStore();

        public void Dispose() => _store.Dispose();

        [Fact]
        public void CloudDataManager_KeepsTheRecordsOfDownloadedFiles()
        {
            var manager = _store.NewCloudManager();
            var key = new CloudFileKey("me", "owner", "doc");
            var firstCopy = manager.GenerateFileName(".docx");
            // Two calls with the same extension must give different paths, so a new download never
            // overwrites an existing copy.
            Assert.NotEqual(firstCopy, manager.GenerateFileName(".docx"));
            Assert.Equal(_store.CloudPaths.DownloadedCloudFilesDirectory, Path.GetDirectoryName(firstCopy));
            Assert.EndsWith(".docx", firstCopy);

            manager.Add(key, firstCopy, "doc.docx", "/Documents/doc.docx");
            File.WriteAllText(firstCopy, "first");

            // A second manager on the same paths sees changes only through the store on disk, so
            // every check through reader shows the record was written, not just kept in memory.
            var reader = _store.NewCloudManager();
            Assert.True(reader.ContainKey(key));
            Assert.Equal(firstCopy, reader.GetDownloadedFilePath(key));
            Assert.Equal("doc.docx", reader.GetCloudFileName(key));
            Assert.Equal("/Documents/doc.docx", reader.GetCloudFilePath(key));

            var secondCopy = manager.GenerateFileName(".docx");
            // firstCopy was written to disk above, so its disappearance shows RemoveAndAdd deletes
            // the old downloaded file while the key moves to secondCopy.
            manager.RemoveAndAdd(key, secondCopy, "doc.docx", "/Documents/doc.docx");
            Assert.False(File.Exists(firstCopy));
            Assert.Equal(secondCopy, reader.GetDownloadedFilePath(key));

            var renamed = new CloudFileKey("me", "owner", "renamed");
            manager.ReplaceKey(key, renamed);
            Assert.False(reader.ContainKey(key));
            Assert.Equal(secondCopy, reader.GetDownloadedFilePath(renamed));

            var moved = new LocalFileKey("/local/moved.docx");
            // This overload also replaces the stored cloud name and path; the old key then reads
            // as absent, giving null rather than throwing.
            manager.ReplaceKey(renamed, moved, "moved.docx", "/Archive/moved.docx");
            Assert.Equal("moved.docx", reader.GetCloudFileName(moved));
            Assert.Equal("/Archive/moved.docx", reader.GetCloudFilePath(moved));
            Assert.Null(reader.GetCloudFileName(renamed));

            File.WriteAllText(secondCopy, "second");
            // secondCopy is created first, so the check after Remove shows the downloaded file is
            // deleted with the record.
            manager.Remove(moved);
            Assert.False(reader.ContainKey(moved));
            Assert.False(File.Exists(secondCopy));

            manager.Add(key, firstCopy, "doc.docx", "/Documents/doc.docx");
            manager.Clear();
            Assert.False(Directory.Exists(_store.CloudPaths.CloudDataDirectory));
            Assert.False(reader.ContainKey(key));
        }

        [Fact]
        public async Task Add_WaitsWhileAnotherWriterHoldsTheStoreLock()
        {
            var manager = _store.NewCloudManager();
            var key = new NewFileKey("doc");
            Directory.CreateDirectory(_store.CloudPaths.CloudDataDirectory);
            Task adding;
            // A handle opened with FileShare.None blocks every other open of the lock file; the
            // directory is created first because the lock file lives inside it.
            using (File.Open(_store.CloudPaths.CloudFilesLockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                adding = Task.Run(() => manager.Add(key, "copy", "doc", "/doc"));
                await Task.Delay(500);
                // After half a second with the lock held the key must still be missing, so Add has
                // not written without the lock; had it failed, awaiting it below would throw.
                Assert.False(manager.ContainKey(key));
            }

            await adding;
            Assert.True(manager.ContainKey(key));
        }
    }
}
