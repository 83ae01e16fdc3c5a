/*
 * Wraps one text message for event handlers, and ToString returns it; after the parameterless
 * constructor it is null.
 */
using System;

namespace CodeSmith.Engine
{
    [Serializable]
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs()
        { }

        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
