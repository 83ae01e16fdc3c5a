using System;

namespace CodeSmith.Core.CommandLine
{
	/// <summary>
	/// Marks a public field as a command line switch. LongName defaults to the field's name,
	/// ShortName to the first letter of the long name; an empty ShortName means none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ArgumentAttribute : Attribute
	{
		public ArgumentAttribute(ArgumentType type)
		{
			Type = type;
		}

		public ArgumentType Type { get; private set; }

		public string ShortName { get; set; }

		public string LongName { get; set; }

		public string HelpText { get; set; }

		/// <summary>
		/// A bool switch shown in the usage text as taking a +/- suffix.
		/// </summary>
		public bool IsToggle { get; set; }
	}

	/// <summary>
	/// The positional argument: what is given without a switch.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DefaultArgumentAttribute : ArgumentAttribute
	{
		public DefaultArgumentAttribute(ArgumentType type)
			: base(type)
		{
		}
	}

	public delegate void ErrorReporter(string message);
}
