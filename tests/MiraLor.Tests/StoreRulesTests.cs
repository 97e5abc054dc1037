/*
 * Checks the store formats and rules beneath the managers: every key type surviving the open-files
 * and cloud-files JSON round trips, empty and malformed stores, duplicate keys on load, keys that
 * name one cloud document, multi-session key equality, and unreadable access times in recoverable
 * entries. OpenFilesManager and the loaders are used directly on memory streams, with a TestStore
 * only where files on disk are needed.
 */
using MiraLor.Cloud.DataStorage;
using MiraLor.Cloud.DataStorage.XmlSerialization;
using MiraLor.Exceptions;
using MiraLor.FileSystemInteractions;
using MiraLor.FileSystemInteractions.Loading;
using MiraLor.FileSystemInteractions.Recovery;
using MiraLor.FileSystemInteractions.Saving;
using MiraLor.FileSystemInteractions.XmlSerialization;
using Xunit;

namespace MiraLor.Tests
{
    public class StoreRulesTests
    {
        /// <summary>
        /// One key of each type, with mapped files, a version, access and sessions filled in, so a
        /// round trip that drops any of them is caught.
        /// </summary>
        private static FileKey[] EveryKeyType()
        {
            // The mapped file is set through the property after construction, unlike the local
            // key's constructor argument.
            var multiSessionLocal = new MultiSessionLocalFileKey("/docs/b.docx", 42) { MappedFile = new MappedFile("owner", "b") };
            return new FileKey[]
            {
                new LocalFileKey("/docs/a.docx", new MappedFile("owner", "a")),
                new CloudFileKey("me", "owner", "c", "v1"),
                new NewFileKey("Document 1"),
                new SharedLinkKey("owner", "d", "Owner Name", "edit"),
                new MultiSessionCloudFileKey("me", new CloudFileId("owner", "e"), null, 7),
                multiSessionLocal,
                new MultiSessionSharedLinkKey(new CloudFileId("owner", "f"), "Owner Name", "view", 9),
            };
        }

        /// <summary>
        /// Compares keys both by equality and by runtime type, then reads fields back by position
        /// in EveryKeyType's order.
        /// </summary>
        private static void AssertSameKeys(FileKey[] expected, IEnumerable<FileKey> actual)
        {
            var actualKeys = actual.ToArray();
            Assert.Equal(expected, actualKeys);
            Assert.Equal(expected.Select(key => key.GetType()), actualKeys.Select(key => key.GetType()));
            // Index 5 is the multi-session local key, which the cast shows is a LocalFileKey.
            Assert.Equal("a", ((LocalFileKey)actualKeys[0]).MappedFile.FileKey);
            Assert.Equal("b", ((LocalFileKey)actualKeys[5]).MappedFile.FileKey);
            Assert.Equal("edit", ((SharedLinkKey)actualKeys[3]).Access);
            // Index 6 is the multi-session shared link key, read as a SharedLinkKey.
            Assert.Equal("Owner Name", ((SharedLinkKey)actualKeys[6]).OwnerName);
        }

        [Fact]
        public void EveryKeyType_SurvivesTheJsonStores()
        {
            var keys = EveryKeyType();
            var openFilesManager = new OpenFilesManager();
            foreach (var key in keys)
            {
                // Each entry gets its own temp folder name from the key's hash code and the
                // Recover state, which is checked after loading.
                openFilesManager.Add(key, new OpenFile { FileKey = key, TempDirectory = "/tmp/" + key.GetHashCode(), State = FileState.Recover });
            }

            using var openFilesStream = new MemoryStream();
            openFilesManager.Save(new OpenFilesJsonSaver(openFilesStream));
            // Loads back from the same stream the saver wrote to.
            var loaded = new OpenFilesJsonLoader(openFilesStream).Load().ToArray();

            AssertSameKeys(keys, loaded.Select(openFile => openFile.FileKey));
            Assert.All(loaded, openFile => Assert.Equal(FileState.Recover, openFile.State));

            using var cloudFilesStream = new MemoryStream();
            // The cloud-files store is written and read the same way, one record per key.
            CloudFilesJson.Write(cloudFilesStream, keys.Select(key => new CloudFileData(key, "/downloads/x", "x.docx", "/x.docx")).ToArray());
            AssertSameKeys(keys, CloudFilesJson.Read(cloudFilesStream).Select(data => data.FileKey));
        }

        [Fact]
        public void EmptyStoresReadAsEmpty_AndMalformedOnesThrow()
        {
            // An empty stream reads as no entries in both formats.
            Assert.Empty(new OpenFilesJsonLoader(new MemoryStream()).Load());
            Assert.Empty(CloudFilesJson.Read(new MemoryStream()));

            using var store = new TestStore();
            var key = new NewFileKey("Document 1");
            var recoveryFilesManager = store.NewManager();
            var cloudDataManager = store.NewCloudManager();
            Assert.False(recoveryFilesManager.Contains(key));
            Assert.False(cloudDataManager.ContainKey(key));

            // A truncated JSON document in the open-files store and plain text in the cloud-files
            // store.
            File.WriteAllText(store.Paths.OpenFilesStorePath, "{ \"Files\": [");
            File.WriteAllText(store.CloudPaths.CloudFilesStorePath, "not json");

            // Reading and writing both parse the store first, so each call throws
            // OpenFilesManagerException, the cloud manager's calls included.
            Assert.Throws<OpenFilesManagerException>(() => recoveryFilesManager.Contains(key));
            Assert.Throws<OpenFilesManagerException>(() => recoveryFilesManager.Add(key, FileState.Opened));
            Assert.Throws<OpenFilesManagerException>(() => cloudDataManager.ContainKey(key));
            Assert.Throws<OpenFilesManagerException>(() => cloudDataManager.Add(key, "/d", "n", "/p"));
        }

        [Fact]
        public void Load_KeepsTheFirstOfRepeatedKeys()
        {
            var key = new NewFileKey("Document 1");
            var manager = new OpenFilesManager();

            // The second entry's key is equal but built separately, so Load compares keys by value
            // and keeps the first entry.
            manager.Load(new ListLoader(
                new OpenFile { FileKey = key, TempDirectory = "first" },
                new OpenFile { FileKey = new NewFileKey("Document 1"), TempDirectory = "second" },
                new OpenFile { FileKey = new NewFileKey("Document 2"), TempDirectory = "third" }));

            Assert.Equal("first", manager.Find(key).TempDirectory);
            // Two entries remain: the first Document 1 and Document 2.
            Assert.Equal(2, manager.GetOpenFiles().Count());
        }

        [Fact]
        public void FindSameDocument_MatchesKeysOfOneCloudFile()
        {
            var manager = new OpenFilesManager();
            var open = new OpenFile { FileKey = new SharedLinkKey("owner", "doc", null, null) };
            manager.Add(open.FileKey, open);

            // A shared link entry is found from a local key mapped to the same owner and file, and
            // from a cloud key of any account.
            Assert.Same(open, manager.FindSameDocument(new LocalFileKey("/docs/doc.docx", new MappedFile("owner", "doc"))));
            Assert.Same(open, manager.FindSameDocument(new CloudFileKey("me", "owner", "doc")));
            // A versioned cloud key, a local key with no mapped file and a different file do not
            // match.
            Assert.Null(manager.FindSameDocument(new CloudFileKey("me", "owner", "doc", "v2")));
            Assert.Null(manager.FindSameDocument(new LocalFileKey("/docs/doc.docx")));
            Assert.Null(manager.FindSameDocument(new CloudFileKey("me", "owner", "other")));

            var cloud = new OpenFile { FileKey = new CloudFileKey("me", "owner", "cloud") };
            manager.Add(cloud.FileKey, cloud);
            // The match works the other way too: a cloud entry is found from a shared link or from
            // another account's key.
            Assert.Same(cloud, manager.FindSameDocument(new SharedLinkKey("owner", "cloud", null, null)));
            Assert.Same(cloud, manager.FindSameDocument(new CloudFileKey("you", "owner", "cloud")));
        }

        [Fact]
        public void MultiSessionKeys_DifferBySession_AndNeverEqualTheirBaseKey()
        {
            var cloudKey = new CloudFileKey("me", "owner", "doc");
            var sharedLinkKey = new SharedLinkKey("owner", "doc", null, null);
            var localKey = new LocalFileKey("/docs/a.docx");

            // Two multi-session keys built from the same base key are equal.
            Assert.Equal(new MultiSessionCloudFileKey(cloudKey), new MultiSessionCloudFileKey(cloudKey));
            // Different session numbers make otherwise equal keys differ, for all three
            // multi-session types.
            Assert.NotEqual(new MultiSessionCloudFileKey("me", cloudKey.FileId, null, 1), new MultiSessionCloudFileKey("me", cloudKey.FileId, null, 2));
            Assert.NotEqual(new MultiSessionLocalFileKey(localKey.FilePath, 1), new MultiSessionLocalFileKey(localKey.FilePath, 2));
            Assert.NotEqual(new MultiSessionSharedLinkKey(sharedLinkKey.FileId, null, null, 1), new MultiSessionSharedLinkKey(sharedLinkKey.FileId, null, null, 2));

            FileKey[] multiSessionKeys = { new MultiSessionCloudFileKey(cloudKey), new MultiSessionLocalFileKey(localKey.FilePath), new MultiSessionSharedLinkKey(sharedLinkKey) };
            FileKey[] baseKeys = { cloudKey, localKey, sharedLinkKey };
            for (var index = 0; index < baseKeys.Length; index++)
            {
                // Checked in both directions, so neither type's Equals accepts the other.
                Assert.False(baseKeys[index].Equals(multiSessionKeys[index]));
                Assert.False(multiSessionKeys[index].Equals(baseKeys[index]));
            }
        }

        [Fact]
        public void UnreadableAccessDateTime_GivesNoLastAccess_AndKeepsTheEntry()
        {
            // One entry's access time does not parse; the other's is year-month-day, then hours,
            // minutes and seconds separated by hyphens.
            var openFiles = new[]
            {
                new OpenFile { FileKey = new NewFileKey("bad"), ApplicationName = "Writer", State = FileState.OpenedModified, AccessDateTime = "yesterday" },
                new OpenFile { FileKey = new NewFileKey("good"), ApplicationName = "Writer", State = FileState.Recover, AccessDateTime = "2024-03-05 14-07-09" },
            };

            // The process callback reports every process dead, so both entries, OpenedModified and
            // Recover, are recoverable.
            var recoverable = RecoverableFiles.From(openFiles, "Writer", processId => false).ToList();

            Assert.Equal(2, recoverable.Count);
            // The unparsable time gives a null LastAccess, but the entry stays in the list.
            Assert.Null(recoverable[0].LastAccess);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), recoverable[1].LastAccess);
        }

        /// <summary>
        /// Hands back a fixed array, so Load can be checked without any serialized store.
        /// </summary>
        private sealed class ListLoader : IOpenFilesLoader
        {
            private readonly OpenFile[] _openFiles;

            public ListLoader(params OpenFile[] openFiles)
            {
                _openFiles = openFiles;
            }

            public IEnumerable<OpenFile> Load() => _openFiles;
        }
    }
}
