using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CodeSmith.Core.CommandLine
{
	/// <summary>
	/// Fills the public fields of an object that carry an <see cref="ArgumentAttribute"/> from a
	/// command line. A switch starts with '/' or '-', its value follows the first ':' or '='; a bool
	/// switch alone means true and a '+' or '-' suffix sets it. Anything else is the positional
	/// (<see cref="DefaultArgumentAttribute"/>) argument, and so is a token starting with '/' that
	/// names no switch, such as an absolute path.
	/// </summary>
	public static class Parser
	{
		/// <summary>
		/// True when the command line asks for help (/?, -?, /help, -help, /h, -h).
		/// </summary>
		public static bool ParseHelp(string[] args)
		{
			return args != null && args.Any(a => a != null && a.Length > 1 && (a[0] == '/' || a[0] == '-')
				&& new[] { "?", "h", "help" }.Contains(a.Substring(1).ToLowerInvariant()));
		}

		/// <summary>
		/// Parses into <paramref name="destination"/>, errors to standard error. False on any error.
		/// </summary>
		public static bool ParseArguments(string[] args, object destination)
		{
			return ParseArguments(args, destination, Console.Error.WriteLine);
		}

		public static bool ParseArguments(string[] args, object destination, ErrorReporter reporter)
		{
			List<Argument> arguments = Argument.For(destination.GetType());
			Argument positional = arguments.FirstOrDefault(a => a.IsDefault);
			bool ok = true;

			foreach (string arg in args)
			{
				if (arg.Length > 1 && (arg[0] == '/' || arg[0] == '-'))
				{
					int end = arg.IndexOfAny(new[] { ':', '=' }, 1);
					string name = end < 0 ? arg.Substring(1) : arg.Substring(1, end - 1);
					string value = end < 0 ? null : arg.Substring(end + 1);
					bool? toggle = null;
					Argument argument = Find(arguments, name);
					if (argument == null && value == null && (name.EndsWith("+") || name.EndsWith("-")))
					{
						argument = Find(arguments, name.Substring(0, name.Length - 1));
						toggle = name.EndsWith("+");
					}

					if (argument != null)
					{
						ok &= argument.Add(value, toggle, reporter);
						continue;
					}

					if (arg[0] == '-' || positional == null)
					{
						reporter(string.Format("Unrecognized command line argument '{0}'.", arg));
						ok = false;
						continue;
					}
				}

				if (positional == null)
				{
					reporter(string.Format("Unrecognized command line argument '{0}'.", arg));
					ok = false;
				}
				else
					ok &= positional.Add(arg, null, reporter);
			}

			foreach (Argument argument in arguments)
				ok &= argument.Finish(destination, reporter);

			return ok;
		}

		/// <summary>
		/// One line a switch: its long form with the value it takes, its help text and short form.
		/// </summary>
		public static string ArgumentsUsage(Type argumentType)
		{
			var usage = new StringBuilder();
			foreach (Argument argument in Argument.For(argumentType))
			{
				string syntax = argument.IsDefault
					? "<" + argument.LongName + ">" + (argument.IsArray ? "..." : "")
					: "/" + argument.LongName + argument.ValueSyntax;
				usage.AppendFormat("  {0,-28} {1}", syntax, argument.Attribute.HelpText);
				if (!argument.IsDefault && !string.IsNullOrEmpty(argument.ShortName))
					usage.AppendFormat(" (short form /{0})", argument.ShortName);
				usage.AppendLine();
			}

			return usage.ToString();
		}

		private static Argument Find(List<Argument> arguments, string name)
		{
			var switches = arguments.Where(a => !a.IsDefault).ToList();
			return switches.FirstOrDefault(a => string.Equals(a.LongName, name, StringComparison.OrdinalIgnoreCase))
				?? switches.FirstOrDefault(a => !string.IsNullOrEmpty(a.ShortName) && string.Equals(a.ShortName, name, StringComparison.OrdinalIgnoreCase));
		}

		private class Argument
		{
			private readonly FieldInfo _field;
			private readonly ArrayList _values = new ArrayList();

			private Argument(FieldInfo field, ArgumentAttribute attribute)
			{
				_field = field;
				Attribute = attribute;
				IsDefault = attribute is DefaultArgumentAttribute;
				IsArray = field.FieldType.IsArray;
				ElementType = IsArray ? field.FieldType.GetElementType() : field.FieldType;
				LongName = attribute.LongName ?? field.Name;
				ShortName = attribute.ShortName ?? LongName.Substring(0, 1);
			}

			public ArgumentAttribute Attribute { get; private set; }
			public bool IsDefault { get; private set; }
			public bool IsArray { get; private set; }
			public Type ElementType { get; private set; }
			public string LongName { get; private set; }
			public string ShortName { get; private set; }

			public string ValueSyntax
			{
				get
				{
					if (ElementType == typeof(bool))
						return Attribute.IsToggle ? "[+|-]" : "";
					if (ElementType.IsEnum)
						return ":{" + string.Join("|", Enum.GetNames(ElementType)) + "}";
					return ":<" + (ElementType == typeof(string) ? "string" : ElementType.Name) + ">";
				}
			}

			public static List<Argument> For(Type type)
			{
				return type.GetFields(BindingFlags.Public | BindingFlags.Instance)
					.Select(f => new { Field = f, Attribute = (ArgumentAttribute)System.Attribute.GetCustomAttribute(f, typeof(ArgumentAttribute)) })
					.Where(f => f.Attribute != null)
					.Select(f => new Argument(f.Field, f.Attribute))
					.ToList();
			}

			public bool Add(string value, bool? toggle, ErrorReporter reporter)
			{
				if (!IsArray && _values.Count > 0)
					return Fail(reporter, "Duplicate '{0}' argument.", LongName);

				object parsed;
				if (ElementType == typeof(bool))
				{
					bool flag = toggle ?? true;
					if (value != null && !bool.TryParse(value, out flag))
						return Fail(reporter, "'{0}' is not a valid value for the '{1}' argument.", value, LongName);
					parsed = flag;
				}
				else if (value == null)
					return Fail(reporter, "Missing value for the '{0}' argument.", LongName);
				else
				{
					try
					{
						parsed = ElementType.IsEnum
							? Enum.Parse(ElementType, value, true)
							: Convert.ChangeType(value, ElementType, CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						parsed = null;
					}

					if (parsed == null || (ElementType.IsEnum && !Enum.IsDefined(ElementType, parsed)))
						return Fail(reporter, "'{0}' is not a valid value for the '{1}' argument.", value, LongName);
				}

				if ((Attribute.Type & ArgumentType.Unique) != 0 && _values.Contains(parsed))
					return Fail(reporter, "Duplicate value '{0}' for the '{1}' argument.", value, LongName);

				_values.Add(parsed);
				return true;
			}

			public bool Finish(object destination, ErrorReporter reporter)
			{
				if (_values.Count == 0)
				{
					if ((Attribute.Type & ArgumentType.Required) != 0)
						return Fail(reporter, "Missing required argument '{0}'.", LongName);
					if (IsArray && _field.GetValue(destination) == null)
						_field.SetValue(destination, Array.CreateInstance(ElementType, 0));
					return true;
				}

				_field.SetValue(destination, IsArray ? _values.ToArray(ElementType) : _values[0]);
				return true;
			}

			private static bool Fail(ErrorReporter reporter, string format, params object[] args)
			{
				reporter(string.Format(format, args));
				return false;
			}
		}
	}
}
