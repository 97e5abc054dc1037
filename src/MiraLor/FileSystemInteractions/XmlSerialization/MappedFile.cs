/*
 * Serializable link from a local file to a cloud file, holding an account and key that
 * LocalFileKey.EqualsBy compares with a FileId. The constructor throws on either null, and the
 * type defines no equality of its own.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "MappedFile", Namespace = "http://quarefen.com")]
    public class MappedFile
    {
        [DataMember(Name = "Account")]
        private string _account;

        [DataMember(Name = "FileKey")]
        private string _fileKey;

        [JsonConstructor]
        public MappedFile(string account, string fileKey)
        {
            _account = account ?? throw new ArgumentNullException(nameof(account));
            _fileKey = fileKey ?? throw new ArgumentNullException(nameof(fileKey));
        }

        public string Account
        {
            get { return _account; }
        }

        public string FileKey
        {
            get { return _fileKey; }
        }
    }
}
