/*
 * Abstract root of every document key stored in the open-files store. The KnownType list serves
 * the DataContract serializer, and the JsonDerivedType list serves System.Text.Json. The JSON side
 * writes a "$type" discriminator such as "CloudFileKey", so a deserialized OpenFile.FileKey comes
 * back as the right subclass. A new subclass has to be added to both lists.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using MiraLor.Cloud;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    /// <summary>
    /// Base class for all keys.
    /// Warning: All subclasses must be serializable!.
    /// </summary>
    [DataContract(Name = "FileKey", Namespace = "http://quarefen.com")]
    [KnownType(typeof(LocalFileKey))]
    [KnownType(typeof(CloudFileKey))]
    [KnownType(typeof(NewFileKey))]
    [KnownType(typeof(SharedLinkKey))]
    [KnownType(typeof(MultiSessionCloudFileKey))]
    [KnownType(typeof(MultiSessionLocalFileKey))]
    [KnownType(typeof(MultiSessionSharedLinkKey))]
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
    [JsonDerivedType(typeof(LocalFileKey), "LocalFileKey")]
    [JsonDerivedType(typeof(CloudFileKey), "CloudFileKey")]
    [JsonDerivedType(typeof(NewFileKey), "NewFileKey")]
    [JsonDerivedType(typeof(SharedLinkKey), "SharedLinkKey")]
    [JsonDerivedType(typeof(MultiSessionCloudFileKey), "MultiSessionCloudFileKey")]
    [JsonDerivedType(typeof(MultiSessionLocalFileKey), "MultiSessionLocalFileKey")]
    [JsonDerivedType(typeof(MultiSessionSharedLinkKey), "MultiSessionSharedLinkKey")]
    public abstract class FileKey
    {
        protected FileKey()
        {
        }

        /// <summary>
        /// Default for keys not tied to a cloud file id; NewFileKey keeps it, so it never matches a
        /// FileId.
        /// </summary>
        public virtual bool EqualsBy(FileId fileId)
        {
            return false;
        }
    }
}
