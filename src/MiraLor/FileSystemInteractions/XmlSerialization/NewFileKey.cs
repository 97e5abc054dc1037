/*
 * Key for a document identified only by a file name. Equality and hashing use that name alone with
 * an ordinal, case-sensitive comparison, so "Doc1" and "doc1" are different keys. EqualsBy is
 * inherited from FileKey, so this key never matches any FileId.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "NewFileKey", Namespace = "http://quarefen.com")]
    public class NewFileKey : FileKey
    {
        [DataMember(Name = "FileName")]
        private string _fileName;

        [JsonConstructor]
        public NewFileKey(string fileName)
        {
            if (fileName is null)
                throw new System.ArgumentNullException(nameof(fileName));

            _fileName = fileName;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public override bool Equals(object obj)
        {
            NewFileKey other = obj as NewFileKey;

            return other != null &&
                FileName == other.FileName;
        }

        public override int GetHashCode()
        {
            return FileName.GetHashCode();
        }
    }
}
