/*
 * Serializable wrapper whose Files array is the root of the persisted open-files store; Files can
 * come back null from deserialization.
 */
using System.Runtime.Serialization;
using MiraLor.FileSystemInteractions.XmlSerialization;

namespace MiraLor.FileSystemInteractions.Loading
{
    /// <summary>
    /// Used to store open files.
    /// </summary>
    [DataContract(Name = "OpenFiles", Namespace = "http://quarefen.com")]
    public class OpenFiles
    {
        [DataMember(Name = "Files")]
        public OpenFile[] Files { get; set; }
    }
}
