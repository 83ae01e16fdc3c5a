/*
 * Holds one message sent over the remoting channel: a type tag, text, file path, raw bytes, an
 * error and a cancellation flag.
 */
using System;

namespace CodeSmith.Engine.Remoting
{
    [Serializable]
    public class RemoteMessage : MarshalByRefObject
    {
        public string Type { get; set; }
        public string Message { get; set; }

        public string FilePath { get; set; }

        public byte[] Data { get; set; }

        public Exception Error { get; set; }

        public bool IsCancelled { get; set; }
    }
}
