using System.Runtime.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    /// <summary>
    /// The contract names and namespace define the persisted format; renaming them breaks reading
    /// existing data.
    /// </summary>
    [DataContract(Name = "OpenFile", Namespace = "http://quarefen.com")]
    public class OpenFile
    {
        /// <summary>
        /// The file's key.
        /// </summary>
        [DataMember(Name = "FileKey")]
        public FileKey FileKey { get; set; }

        /// <summary>
        /// The file's temp directory.
        /// </summary>
        [DataMember(Name = "TempDirectory")]
        public string TempDirectory { get; set; }

        /// <summary>
        /// The process this file is opened in.
        /// </summary>
        [DataMember(Name = "ProcessId")]
        public int ProcessId { get; set; }

        /// <summary>
        /// The file's state.
        /// </summary>
        [DataMember(Name = "State")]
        public FileState? State { get; set; }

        /// <summary>
        /// The time this file was accessed. Can be null.
        /// </summary>
        [DataMember(Name = "AccessDateTime")]
        public string AccessDateTime { get; set; }

        /// <summary>
        /// The file real content type. Can be null.
        /// </summary>
        [DataMember(Name = "RealType")]
        public string RealType { get; set; }

        /// <summary>
        /// Name of the application this file is opened from.
        /// </summary>
        [DataMember(Name = "ApplicationName")]
        public string ApplicationName { get; set; }
    }
}
