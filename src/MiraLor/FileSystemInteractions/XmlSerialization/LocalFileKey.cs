/*
 * Key for a document on the local disk, identified by its path and optionally mapped to a cloud
 * file through a MappedFile. Equality and hashing use the path alone, while EqualsBy uses only the
 * mapping, so matching against a FileId depends on the mapping and not on the path.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using MiraLor.Cloud;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "LocalFileKey", Namespace = "http://quarefen.com")]
    public class LocalFileKey : FileKey
    {
        [DataMember(Name = "FilePath")]
        private string _filePath;

        [DataMember(Name = "MappedFile")]
        private MappedFile _mappedFile;

        public LocalFileKey(string filePath)
            : this(filePath, null)
        {
        }

        [JsonConstructor]
        public LocalFileKey(string filePath, MappedFile mappedFile)
        {
            if (filePath is null)
                throw new System.ArgumentNullException(nameof(filePath));

            _filePath = filePath;
            _mappedFile = mappedFile;
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public MappedFile MappedFile
        {
            get { return _mappedFile; }
            // MappedFile is the only settable state; Equals and GetHashCode ignore it, so setting
            // it doesn't move the key within a dictionary or set.
            set { _mappedFile = value; }
        }

        public override bool Equals(object obj)
        {
            LocalFileKey other = obj as LocalFileKey;

            // Paths are compared ordinally and case-sensitively, so "C:\a.txt" and "c:\a.txt" are
            // different keys; the GetType check keeps subclasses apart.
            return other != null &&
                other.GetType() == GetType() &&
                FilePath == other.FilePath;
        }

        public override int GetHashCode()
        {
            return FilePath.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("File path: {0}", FilePath);
        }

        public override bool EqualsBy(FileId fileId)
        {
            // An unmapped key never matches any FileId.
            return MappedFile != null &&
                fileId != null &&
                string.Equals(MappedFile.Account, fileId.Account) &&
                string.Equals(MappedFile.FileKey, fileId.Key);
        }
    }
}
