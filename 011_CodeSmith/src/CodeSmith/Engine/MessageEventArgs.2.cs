/*
 * Carries a single text message for events; ToString returns that text, which is null after the
 * parameterless constructor.
 */
using System;

namespace CodeSmith.Engine
{
	[Serializable]
	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs() { }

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
