/*
 * File key for a document in a cloud account. It holds the user's account, a CloudFileId with its
 * own account and key, and an optional version. Constructors either take a ready CloudFileId or
 * build one from its two strings. Equality covers all three parts and requires the exact runtime
 * type, while EqualsBy looks only at the file id's account and key.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using MiraLor.Cloud;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "CloudFileKey", Namespace = "http://quarefen.com")]
    public class CloudFileKey : FileKey
    {
        [DataMember(Name = "Account")]
        private string _account;

        [DataMember(Name = "FileId")]
        private CloudFileId _fileId;

        [DataMember(Name = "Version")]
        private string _version;

        [JsonConstructor]
        public CloudFileKey(string account, CloudFileId fileId, string version)
        {
            if (account is null)
                throw new System.ArgumentNullException(nameof(account));

            if (fileId is null)
                throw new System.ArgumentNullException(nameof(fileId));

            _account = account;
            _fileId = fileId;
            _version = version;
        }

        /// <summary>
        /// Forwards the id's own account and key as fileAccount and fileKey, so the three-string
        /// constructor builds a new CloudFileId and leaves Version null.
        /// </summary>
        public CloudFileKey(string account, CloudFileId fileId)
            : this(account, fileId.Account, fileId.FileKey)
        {
        }

        public CloudFileKey(string account, string fileAccount, string fileKey, string version)
        {
            if (account is null)
                throw new System.ArgumentNullException(nameof(account));

            if (fileAccount is null)
                throw new System.ArgumentNullException(nameof(fileAccount));

            if (fileKey is null)
                throw new System.ArgumentNullException(nameof(fileKey));

            _account = account;
            _fileId = new CloudFileId(fileAccount, fileKey);
            _version = version;
        }

        public CloudFileKey(string account, string fileAccount, string fileKey)
            : this(account, fileAccount, fileKey, null)
        {
        }

        /// <summary>
        /// The account of the current user.
        /// </summary>
        public string Account
        {
            get { return _account; }
        }

        public CloudFileId FileId
        {
            get { return _fileId; }
        }

        /// <summary>
        /// The revision of the cloud file.
        /// </summary>
        public string Version
        {
            get { return _version; }
        }

        public override bool Equals(object obj)
        {
            CloudFileKey other = obj as CloudFileKey;

            // The GetType check stops a CloudFileKey from equalling a MultiSessionCloudFileKey
            // with the same data, and the reverse; two null versions count as equal.
            return other != null &&
                other.GetType() == GetType() &&
                Account == other.Account &&
                FileId.Equals(other.FileId) &&
                string.Equals(Version, other.Version);
        }

        public override int GetHashCode()
        {
            // A null version contributes 0, in line with Equals, which treats two null versions as
            // equal.
            int hash = Version != null ? Version.GetHashCode() : 0;
            return Account.GetHashCode() ^ FileId.GetHashCode() ^ hash;
        }

        public override bool EqualsBy(FileId fileId)
        {
            if (fileId is null)
                return false;

            // Version and the user's Account are ignored, so a key for file ("a","k") matches
            // FileId("a","k") in any version and for any user account.
            return string.Equals(this.FileId.Account, fileId.Account) && string.Equals(this.FileId.FileKey, fileId.Key);
        }
    }
}
