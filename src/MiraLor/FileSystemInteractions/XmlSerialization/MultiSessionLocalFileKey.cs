/*
 * Local file key extended with a session id that defaults to the current process id, so one path
 * opened by two processes gives two keys.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace MiraLor.FileSystemInteractions.XmlSerialization
{
    [DataContract(Name = "MultiSessionLocalFileKey", Namespace = "http://quarefen.com")]
    public class MultiSessionLocalFileKey : LocalFileKey
    {
        public MultiSessionLocalFileKey(string filePath) : this(filePath, System.Diagnostics.Process.GetCurrentProcess().Id)
        {
        }

        [JsonConstructor]
        public MultiSessionLocalFileKey(string filePath, int sessionId) : base(filePath)
        {
            this.sessionId = sessionId;
        }

        [DataMember(Name = "SessionId")]
        private int sessionId;

        public int SessionId => sessionId;

        public override bool Equals(object obj)
        {
            if (obj is not MultiSessionLocalFileKey other)
                return false;

            // Equal only with the same path, exact type and session id.
            return base.Equals(obj) && sessionId == other.sessionId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), sessionId);
        }
    }
}
