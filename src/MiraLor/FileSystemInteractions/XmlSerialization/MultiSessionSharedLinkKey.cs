/*
 * Shared-link key extended with a session id, which makes keys for the same link in different
 * processes distinct. The copy constructor takes the link's id parts, owner and access, then
 * stamps the current process id. The JSON constructor restores a stored session id.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "MultiSessionSharedLinkKey", Namespace = "http://quarefen.com")]
    public class MultiSessionSharedLinkKey : SharedLinkKey
    {
        [DataMember(Name = "SessionId")]
        private int sessionId;

        public MultiSessionSharedLinkKey(SharedLinkKey linkKey)
            : base(linkKey.FileId.Account, linkKey.FileId.FileKey, linkKey.OwnerName, linkKey.Access)
        {
            sessionId = System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        [JsonConstructor]
        public MultiSessionSharedLinkKey(CloudFileId fileId, string ownerName, string access, int sessionId)
            : base(fileId, ownerName, access)
        {
            this.sessionId = sessionId;
        }

        public int SessionId
        {
            get { return sessionId; }
        }

        public override bool Equals(object obj)
        {
            if (obj is not MultiSessionSharedLinkKey other)
                return false;

            // Identity is the file id plus the session id; owner name and access play no part, as
            // in SharedLinkKey.
            return base.Equals(obj) && sessionId == other.sessionId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), sessionId);
        }
    }
}
