/*
 * Checks Parser.ParseArguments, ParseHelp and ArgumentsUsage against three argument classes, each
 * test filling a fresh destination object. Two helpers wrap ParseArguments: Parse expects success
 * and puts any reported errors in the assertion message, while Errors expects failure and returns
 * the collected messages. The parser reports problems through a callback instead of throwing, so
 * counting that list is how a test shows exactly one problem was found.
 */
using System;
using System.Collections.Generic;
using CodeSmith.Core.CommandLine;
using CodeSmith.Engine;
using MelnoRix;
using NUnit.Framework;

namespace CodeSmith.Core.Tests
{
	/// <summary>
	/// The command-line rules the programs' argument classes rely on, on those classes: the
	/// console generator's (ConsoleArguments), the Explorer's (CodeSmithArguments) and the schema
	/// console's (SchemaArguments).
	/// </summary>
	[TestFixture]
	public class ParserTests
	{
		/// <summary>
		/// T needs a parameterless constructor because the parser fills an existing instance.
		/// errors.Add is the report callback, and joining the errors with "; " makes a failed
		/// assertion show every message the parser gave.
		/// </summary>
		private static T Parse<T>(params string[] args) where T : new()
		{
			var arguments = new T();
			var errors = new List<string>();
			Assert.IsTrue(Parser.ParseArguments(args, arguments, errors.Add), string.Join("; ", errors));
			return arguments;
		}

		/// <summary>
		/// Takes object instead of a type parameter so a test can pass a bare object with no
		/// fields, as the stray-token case does.
		/// </summary>
		private static List<string> Errors(object destination, params string[] args)
		{
			var errors = new List<string>();
			Assert.IsFalse(Parser.ParseArguments(args, destination, errors.Add));
			return errors;
		}

		[Test]
		public void SwitchFormsAndThePositionalArgument()
		{
			// "/p:a=b" splits at its first ':' and gives "a=b"; "-property=c:d" splits at its
			// first '=' and gives "c:d"; "/UPGRADE" matches the long name although its case
			// differs.
			ConsoleArguments arguments = Parse<ConsoleArguments>("sample.csp", "/p:a=b", "-property=c:d", "/UPGRADE=new.csp", "/projects/a.csp");

			// The value follows the first ':' or '='; long and short names match in any case, and a
			// '/' token that names no switch, such as an absolute path, is positional.
			CollectionAssert.AreEqual(new[] { "sample.csp", "/projects/a.csp" }, arguments.Files);
			CollectionAssert.AreEqual(new[] { "a=b", "c:d" }, arguments.Property);
			Assert.AreEqual("new.csp", arguments.Upgrade);
			// Short forms match in any case on the other classes too: "/O:x" sets
			// SchemaArguments.Output.
			Assert.AreEqual("x", Parse<SchemaArguments>("a.xsd", "/O:x").Output);
		}

		[Test]
		public void BoolSwitchesAloneAreTrueAndTakeAPlusOrMinusSuffix()
		{
			ConsoleArguments arguments = Parse<ConsoleArguments>("-verbose", "/debug-", "/nologo+");

			Assert.IsTrue(arguments.Verbose);
			Assert.IsFalse(arguments.Debug);
			Assert.IsTrue(arguments.NoLogo);
			Assert.IsTrue(Parse<CodeSmithArguments>("/u").Uninstall, "the short name defaults to the first letter");
		}

		[Test]
		public void FieldsNotGivenKeepTheirValueAndArraysBecomeEmpty()
		{
			// An empty argument list still parses, so no ConsoleArguments field is required.
			ConsoleArguments arguments = Parse<ConsoleArguments>();

			Assert.AreEqual(0, arguments.Files.Length);
			Assert.AreEqual(0, arguments.Property.Length);
			// Output was not given, so it keeps the value its class starts it with, the working
			// directory.
			Assert.AreEqual(Environment.CurrentDirectory, Parse<SchemaArguments>("a.xsd").Output);
		}

		[Test]
		public void EnumValuesMatchInAnyCase()
		{
			Assert.AreEqual(OutputLanguage.VB, Parse<SchemaArguments>("a.xsd", "/l:vb").Language);
			Assert.AreEqual(OutputLanguage.CS, Parse<SchemaArguments>("a.xsd", "/Language=Cs").Language);
		}

		/// <summary>
		/// Each case must yield exactly one error. "/u" and "/upgrade" are the same at-most-once
		/// switch, and "/p:a=1" given twice repeats a value where duplicates are refused.
		/// </summary>
		[TestCase("/u:a", "/upgrade:b", TestName = "AtMostOnceSwitchRepeated")]
		[TestCase("/p:a=1", "/p:a=1", TestName = "MultipleUniqueValueRepeated")]
		[TestCase("x.csp", "x.csp", TestName = "PositionalValueRepeated")]
		[TestCase("-unknown", TestName = "UnknownSwitch")]
		[TestCase("/upgrade", TestName = "SwitchWithoutItsValue")]
		[TestCase("/nologo:maybe", TestName = "NoSuchBoolValue")]
		public void ErrorsAreReportedAndFailTheParse(params string[] args)
		{
			Assert.AreEqual(1, Errors(new ConsoleArguments(), args).Count);
		}

		[Test]
		public void MissingRequiredUnexpectedPositionalAndUnknownEnumArgumentsAreErrors()
		{
			// With no arguments, SchemaArguments lacks its required positional, and the message
			// names "Schema".
			StringAssert.Contains("Schema", Errors(new SchemaArguments())[0]);
			Assert.AreEqual(1, Errors(new SchemaArguments(), "a.xsd", "b.xsd").Count);
			Assert.AreEqual(1, Errors(new SchemaArguments(), "a.xsd", "/l:java").Count);
			Assert.AreEqual(1, Errors(new CodeSmithArguments(), "a.cst", "b.cst").Count);
			// A plain object has no fields, so a positional token has nowhere to go.
			Assert.AreEqual(1, Errors(new object(), "stray").Count);
		}

		/// <summary>
		/// Only "?", "help" and "h" after '/' or '-' count, so "/helpme" and a bare "help" don't.
		/// Putting each after "a.csp" shows a request is found anywhere in the list.
		/// </summary>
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
			// One line per field, split on '\n' in declaration order. The indexes follow
			// ConsoleArguments' field order: the positional files first, then property, then
			// verbose at index 3, and a fifth field with no short form.
			string[] lines = Parser.ArgumentsUsage(typeof(ConsoleArguments)).Split('\n');

			StringAssert.Contains("<file>...", lines[0]);
			StringAssert.Contains("Project file(s) to be used", lines[0]);
			StringAssert.Contains("/property:<string>", lines[1]);
			StringAssert.Contains("can be used. (short form /p)", lines[1]);
			StringAssert.Contains("/verbose[+|-]", lines[3]);
			StringAssert.Contains("(short form /v)", lines[3]);
			StringAssert.DoesNotContain("short form", lines[4]);
			// Enum fields list their value names in braces, separated by '|'.
			StringAssert.Contains("/language:{CS|VB}", Parser.ArgumentsUsage(typeof(SchemaArguments)));
		}
	}
}
