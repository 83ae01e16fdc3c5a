/*
 * An exception with a fixed message about using the generator API without a permitting license;
 * Message ignores any text held by the base class.
 */
using System;
using System.Runtime.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Used when a plugin's publisher is invalid.
	/// </summary>
	[Serializable]
	public class InvalidPublisherException : ApplicationException
	{
		#region Constructors

		public InvalidPublisherException() {}

		/// <summary>
		/// Even after deserialization, Message still returns the constant below.
		/// </summary>
		protected InvalidPublisherException(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#endregion

		#region Properties

		private const string MESSAGE = "The Generator API can't be used in custom applications without a Generator Professional or Generator SDK license.";

		public override string Message
		{
			get { return MESSAGE; }
		}

		#endregion
	}
}
