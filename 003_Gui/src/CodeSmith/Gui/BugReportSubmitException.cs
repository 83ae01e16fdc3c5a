/*
 * Defines a serializable SystemException whose message is given directly or looked up by name in
 * resources tied to a type, optionally wrapping an inner exception.
 */
using System;
using System.Runtime.Serialization;
using System.Resources;

namespace CodeSmith.Gui
{
	[Serializable]
	public class BugReportSubmitException : SystemException, ISerializable
	{
		// This constructor must be implemented
		protected BugReportSubmitException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		
		/// <summary>
		/// Builds a ResourceManager over the resources of resourceSource's assembly and uses the
		/// string stored under resourceName as the message; a name that is not found yields a null
		/// message.
		/// </summary>
		public BugReportSubmitException(Type resourceSource, string resourceName, Exception innerException)
			: base(new ResourceManager(resourceSource).GetString(resourceName), innerException)
		{
		}

		public BugReportSubmitException(Type resourceSource, string resourceName)
			: base(new ResourceManager(resourceSource).GetString(resourceName))
		{
		}

		public BugReportSubmitException(string message, Exception innerException) :
			base(message, innerException)
		{
		}

		public BugReportSubmitException(string message):
			base (message)
		{ 
		}

		public BugReportSubmitException():
			base() 
		{
		}
	}
}
