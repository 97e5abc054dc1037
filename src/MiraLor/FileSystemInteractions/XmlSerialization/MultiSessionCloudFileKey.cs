/*
 * Cloud file key that also carries a session id, so the same cloud file in different sessions
 * yields distinct keys. The copy constructor stamps the current process id as the session id, and
 * the JSON constructor restores a stored one.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "MultiSessionCloudFileKey", Namespace = "http://quarefen.com")]
    public class MultiSessionCloudFileKey : CloudFileKey
    {
        [DataMember(Name = "SessionId")]
        private int sessionId;

        public MultiSessionCloudFileKey(CloudFileKey cloudKey)
        : base(cloudKey.Account, cloudKey.FileId.Account, cloudKey.FileId.FileKey, cloudKey.Version)
        {
            sessionId = System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        [JsonConstructor]
        public MultiSessionCloudFileKey(string account, CloudFileId fileId, string version, int sessionId)
            : base(account, fileId, version)
        {
            this.sessionId = sessionId;
        }

        public int SessionId
        {
            get { return sessionId; }
        }

        public override bool Equals(object obj)
        {
            if (obj is not MultiSessionCloudFileKey other)
                return false;

            // base.Equals adds the exact-type check and the comparison of account, file id and
            // version; a plain CloudFileKey with equal data still differs.
            return base.Equals(obj) && sessionId == other.sessionId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), sessionId);
        }
    }
}
