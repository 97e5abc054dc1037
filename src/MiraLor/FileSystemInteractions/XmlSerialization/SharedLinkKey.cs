/*
 * Key for a cloud file opened through a shared link, made of the file's CloudFileId plus the
 * link's owner name and access string. Only the file id defines identity, so two links to one file
 * with different owner or access are equal keys. EqualsBy matches a FileId with the same account
 * and key.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using MiraLor.Cloud;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "SharedLinkKey", Namespace = "http://quarefen.com")]
    public class SharedLinkKey : FileKey
    {
        [DataMember(Name = "FileId")]
        private CloudFileId _fileId;

        [DataMember(Name = "OwnerName")]
        private string _ownerName;

        [DataMember(Name = "Access")]
        private string _access;

        /// <summary>
        /// Builds the CloudFileId from its two strings; owner and access may be null.
        /// </summary>
        public SharedLinkKey(string account, string fileKey, string ownerName, string access)
        {
            if (account is null)
                throw new System.ArgumentNullException(nameof(account));

            if (fileKey is null)
                throw new System.ArgumentNullException(nameof(fileKey));

            _fileId = new CloudFileId(account, fileKey);
            _ownerName = ownerName;
            _access = access;
        }

        [JsonConstructor]
        public SharedLinkKey(CloudFileId fileId, string ownerName, string access)
        {
            _fileId = fileId ?? throw new System.ArgumentNullException(nameof(fileId));
            _ownerName = ownerName;
            _access = access;
        }

        public CloudFileId FileId
        {
            get { return _fileId; }
        }

        public string OwnerName
        {
            get { return _ownerName; }
        }

        public string Access
        {
            get { return _access; }
        }

        public override bool Equals(object obj)
        {
            SharedLinkKey other = obj as SharedLinkKey;

            // The GetType check keeps a SharedLinkKey apart from a MultiSessionSharedLinkKey for
            // the same file.
            return other != null &&
                other.GetType() == GetType() &&
                FileId.Equals(other.FileId);
        }

        public override int GetHashCode()
        {
            return FileId.GetHashCode();
        }

        public override bool EqualsBy(FileId fileId)
        {
            if (fileId is null)
                return false;

            // For example, a link to ("a","k") matches FileId("a","k") but not FileId("a","x").
            return string.Equals(this.FileId.Account, fileId.Account) && string.Equals(this.FileId.FileKey, fileId.Key);
        }
    }
}
