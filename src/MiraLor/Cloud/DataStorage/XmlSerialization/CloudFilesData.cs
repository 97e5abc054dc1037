/*
 * Wraps an array of CloudFileData entries, serialized under the member name CloudFileData.
 */
using System.Runtime.Serialization;

namespace MiraLor.Cloud.DataStorage.XmlSerialization
{
    [DataContract(Name = "CloudFilesData", Namespace = "http://quarefen.com")]
    public class CloudFilesData
    {
        [DataMember(Name = "CloudFileData")]
        public CloudFileData[] Files { get; set; }
    }
}
