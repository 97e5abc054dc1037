/*
 * Holds one cloud file record, a FileKey plus a downloaded path, a cloud file name and a cloud
 * file path, and is readable by both the data-contract and System.Text.Json serializers. The
 * data-contract serializer reads and writes the private fields directly without running the
 * constructor. JSON goes through the constructor marked JsonConstructor, so its null checks apply
 * on that path.
 */
using System;
using MiraLor.FileSystemInteractions.XmlSerialization;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.Cloud.DataStorage.XmlSerialization
{
    [DataContract(Name = "CloudFileData", Namespace = "http://quarefen.com")]
    public class CloudFileData
    {
        [DataMember(Name = "FileKey")]
        private FileKey _fileKey;

        [DataMember(Name = "DownloadedFilePath")]
        private string _downloadedFilePath;

        [DataMember(Name = "CloudFileName")]
        private string _cloudFileName;

        [DataMember(Name = "CloudFilePath")]
        private string _cloudFilePath;

        /// <summary>
        /// System.Text.Json binds each parameter to the property of the same name, ignoring case;
        /// DownloadedFilePath has no setter, so this constructor is its only way in from JSON.
        /// </summary>
        [JsonConstructor]
        public CloudFileData(
            FileKey fileKey,
            string downloadedFilePath, 
            string cloudFileName,
            string cloudFilePath)
        {
            if (fileKey == null)
            {
                throw new ArgumentNullException(nameof(fileKey));
            }

            if (downloadedFilePath == null)
            {
                throw new ArgumentNullException(nameof(downloadedFilePath));
            }

            if (cloudFileName == null)
            {
                throw new ArgumentNullException(nameof(cloudFileName));
            }

            if (cloudFilePath == null)
            {
                throw new ArgumentNullException(nameof(cloudFilePath));
            }

            _fileKey = fileKey;
            _downloadedFilePath = downloadedFilePath;
            _cloudFileName = cloudFileName;
            _cloudFilePath = cloudFilePath;
        }

        public FileKey FileKey
        { 
            get { return _fileKey; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("fileKey cannot be null");
                }

                _fileKey = value;
            }
        }

        public string DownloadedFilePath
        {
            get { return _downloadedFilePath; }
        }

        /// <summary>
        /// Only FileKey keeps its non-null rule after construction; this setter and the
        /// CloudFilePath setter store any value they are given, null included.
        /// </summary>
        public string CloudFileName
        {
            get { return _cloudFileName; }
            set { _cloudFileName = value; }
        }

        public string CloudFilePath
        {
            get { return _cloudFilePath; }
            set { _cloudFilePath = value; }
        }
    }
}
