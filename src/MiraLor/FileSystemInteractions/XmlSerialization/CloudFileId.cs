/*
 * Serializable value object naming a cloud file by account and key, with equality over both
 * strings. Its private fields carry the DataContract names. For JSON it uses the JsonConstructor,
 * whose parameter names match the Account and FileKey properties.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    /// <summary>
    /// Identifies a cloud file by account and key.
    /// </summary>
    [DataContract(Name = "CloudFileId", Namespace = "http://quarefen.com")]
    public class CloudFileId
    {
        [DataMember(Name = "Account")]
        private string _account;

        [DataMember(Name = "FileKey")]
        private string _fileKey;

        [JsonConstructor]
        public CloudFileId(string account, string fileKey)
        {
            if (account is null)
                throw new System.ArgumentNullException(nameof(account));

            if (fileKey is null)
                throw new System.ArgumentNullException(nameof(fileKey));

            // Rejecting nulls above lets Equals and GetHashCode dereference both parts for
            // instances built through this constructor.
            _account = account;
            _fileKey = fileKey;
        }

        public string Account
        {
            get { return _account; }
        }

        public string FileKey
        {
            get { return _fileKey; }
        }

        public override bool Equals(object obj)
        {
            CloudFileId other = obj as CloudFileId;

            // Any object that is not a CloudFileId, including null, compares unequal.
            if (other is null)
                return false;

            return Account == other.Account && FileKey == other.FileKey;
        }

        public override int GetHashCode()
        {
            return Account.GetHashCode() ^ FileKey.GetHashCode();
        }
    }
}
