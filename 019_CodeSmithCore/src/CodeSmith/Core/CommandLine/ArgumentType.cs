using System;

namespace CodeSmith.Core.CommandLine
{
	/// <summary>
	/// How often a command line argument may or must be given.
	/// </summary>
	[Flags]
	public enum ArgumentType
	{
		/// <summary>Optional, given once at most.</summary>
		AtMostOnce = 0x00,
		/// <summary>Must be given.</summary>
		Required = 0x01,
		/// <summary>Each value may be given only once.</summary>
		Unique = 0x02,
		/// <summary>May be given more than once (array fields).</summary>
		Multiple = 0x04,
		MultipleUnique = Multiple | Unique,
	}
}
