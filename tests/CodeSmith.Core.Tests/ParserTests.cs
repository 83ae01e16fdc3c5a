using System.Collections.Generic;
using CodeSmith.Core.CommandLine;
using NUnit.Framework;

namespace CodeSmith.Core.Tests
{
	/// <summary>
	/// The command-line rules the programs' argument classes rely on. The switches below take the
	/// shapes of the console generator's, the Explorer's and the schema console's arguments.
	/// </summary>
	[TestFixture]
	public class ParserTests
	{
		public enum Language { CS, VB }

		public class Arguments
		{
			[DefaultArgument(ArgumentType.MultipleUnique, LongName = "file", HelpText = "Project file(s).")]
			public string[] Files;

			[Argument(ArgumentType.MultipleUnique, ShortName = "p", LongName = "property", HelpText = "Assign a property.")]
			public string[] Property;

			[Argument(ArgumentType.AtMostOnce, ShortName = "u", LongName = "upgrade", HelpText = "Upgrade to this file.")]
			public string Upgrade;

			[Argument(ArgumentType.AtMostOnce, LongName = "verbose", HelpText = "Verbose messages.", IsToggle = true)]
			public bool Verbose;

			[Argument(ArgumentType.AtMostOnce, ShortName = "", LongName = "debug", HelpText = "Debug information.", IsToggle = true)]
			public bool Debug = true;

			[Argument(ArgumentType.AtMostOnce, ShortName = "", LongName = "nologo", HelpText = "No logo.")]
			public bool NoLogo;

			[Argument(ArgumentType.AtMostOnce, HelpText = "Output language.")]
			public Language Language = Language.VB;

			[Argument(ArgumentType.AtMostOnce, ShortName = "o", LongName = "out", HelpText = "Output directory.")]
			public string Output = "current";
		}

		public class SchemaArguments
		{
			[DefaultArgument(ArgumentType.Required, HelpText = "Schema to import.")]
			public string Schema;
		}

		private static Arguments Parse(params string[] args)
		{
			var arguments = new Arguments();
			var errors = new List<string>();
			Assert.IsTrue(Parser.ParseArguments(args, arguments, errors.Add), string.Join("; ", errors));
			return arguments;
		}

		private static List<string> Errors(object destination, params string[] args)
		{
			var errors = new List<string>();
			Assert.IsFalse(Parser.ParseArguments(args, destination, errors.Add));
			return errors;
		}

		[Test]
		public void SwitchFormsAndThePositionalArgument()
		{
			Arguments arguments = Parse("sample.csp", "/p:a=b", "-property=c:d", "/UPGRADE=new.csp", "/projects/a.csp", "/o:x");

			// The value follows the first ':' or '='; long and short names match in any case, and a
			// '/' token that names no switch, such as an absolute path, is positional.
			CollectionAssert.AreEqual(new[] { "sample.csp", "/projects/a.csp" }, arguments.Files);
			CollectionAssert.AreEqual(new[] { "a=b", "c:d" }, arguments.Property);
			Assert.AreEqual("new.csp", arguments.Upgrade);
			Assert.AreEqual("x", arguments.Output);
		}

		[Test]
		public void BoolSwitchesAloneAreTrueAndTakeAPlusOrMinusSuffix()
		{
			Arguments arguments = Parse("-verbose", "/debug-", "/nologo+");

			Assert.IsTrue(arguments.Verbose);
			Assert.IsFalse(arguments.Debug);
			Assert.IsTrue(arguments.NoLogo);
			Assert.IsTrue(Parse("/v").Verbose, "the short name defaults to the first letter");
		}

		[Test]
		public void FieldsNotGivenKeepTheirValueAndArraysBecomeEmpty()
		{
			Arguments arguments = Parse();

			Assert.AreEqual(0, arguments.Files.Length);
			Assert.AreEqual(0, arguments.Property.Length);
			Assert.AreEqual("current", arguments.Output);
			Assert.IsTrue(arguments.Debug);
			Assert.AreEqual(Language.VB, arguments.Language);
		}

		[Test]
		public void EnumValuesMatchInAnyCase()
		{
			Assert.AreEqual(Language.CS, Parse("/l:cs").Language);
			Assert.AreEqual(Language.VB, Parse("/Language=Vb").Language);
		}

		[TestCase("/u:a", "/upgrade:b", TestName = "AtMostOnceSwitchRepeated")]
		[TestCase("/p:a=1", "/p:a=1", TestName = "MultipleUniqueValueRepeated")]
		[TestCase("x.csp", "x.csp", TestName = "PositionalValueRepeated")]
		[TestCase("-unknown", TestName = "UnknownSwitch")]
		[TestCase("/upgrade", TestName = "SwitchWithoutItsValue")]
		[TestCase("/l:java", TestName = "NoSuchEnumValue")]
		[TestCase("/nologo:maybe", TestName = "NoSuchBoolValue")]
		public void ErrorsAreReportedAndFailTheParse(params string[] args)
		{
			Assert.AreEqual(1, Errors(new Arguments(), args).Count);
		}

		[Test]
		public void MissingRequiredAndUnexpectedPositionalArgumentsAreErrors()
		{
			StringAssert.Contains("Schema", Errors(new SchemaArguments())[0]);
			Assert.AreEqual(1, Errors(new SchemaArguments(), "a.xsd", "b.xsd").Count);
			Assert.AreEqual(1, Errors(new object(), "stray").Count);
		}

		[TestCase("/?", ExpectedResult = true)]
		[TestCase("-?", ExpectedResult = true)]
		[TestCase("/help", ExpectedResult = true)]
		[TestCase("-h", ExpectedResult = true)]
		[TestCase("/helpme", ExpectedResult = false)]
		[TestCase("help", ExpectedResult = false)]
		public bool ParseHelpFindsAHelpRequest(string arg)
		{
			return Parser.ParseHelp(new[] { "a.csp", arg });
		}

		[Test]
		public void UsageListsNamesValueTypesAndHelpText()
		{
			string[] lines = Parser.ArgumentsUsage(typeof(Arguments)).Split('\n');

			StringAssert.Contains("<file>...", lines[0]);
			StringAssert.Contains("Project file(s).", lines[0]);
			StringAssert.Contains("/property:<string>", lines[1]);
			StringAssert.Contains("Assign a property. (short form /p)", lines[1]);
			StringAssert.Contains("/verbose[+|-]", lines[3]);
			StringAssert.Contains("(short form /v)", lines[3]);
			StringAssert.DoesNotContain("short form", lines[4]);
			StringAssert.Contains("/Language:{CS|VB}", lines[6]);
		}
	}
}
