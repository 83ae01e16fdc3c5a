/*
 * Calls the schema console's non-public Main in-process through reflection and captures everything
 * it writes to standard output and error. Each test works in its own temporary folder that holds a
 * small valid schema, and the tests check the exit codes: 0 when the assembly is built, 1 with the
 * usage when the schema is missing, and 2 when the schema has errors.
 */
using System;
using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace CodeSmith.Console.Xsd.Tests
{
	/// <summary>
	/// csxsd.exe from its Main: a schema compiled into an assembly, the usage, the schema's errors.
	/// </summary>
	[TestFixture]
	public class SchemaConsoleTests
	{
		/// <summary>
		/// An Order element with a repeating Item string element and an int Id attribute.
		/// </summary>
		private const string OrderSchema =
			"<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" elementFormDefault=\"qualified\">" +
			"<xs:element name=\"Order\"><xs:complexType><xs:sequence><xs:element name=\"Item\" type=\"xs:string\" maxOccurs=\"unbounded\" /></xs:sequence>" +
			"<xs:attribute name=\"Id\" type=\"xs:int\" /></xs:complexType></xs:element></xs:schema>";

		private string _folder;

		[SetUp]
		public void CreateFolder()
		{
			_folder = Path.Combine(Path.GetTempPath(), "csxsd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
			File.WriteAllText(Path.Combine(_folder, "Order.xsd"), OrderSchema);
		}

		[TearDown]
		public void DeleteFolder() => Directory.Delete(_folder, true);

		/// <summary>
		/// Both console streams go to one StringWriter and are restored in finally, so later output
		/// is not captured even if Main throws, and output is still set.
		/// </summary>
		private static int Run(out string output, params string[] args)
		{
			TextWriter console = System.Console.Out, error = System.Console.Error;
			var writer = new StringWriter();
			System.Console.SetOut(writer);
			System.Console.SetError(writer);
			try
			{
				MethodInfo main = typeof(EntryPoint).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
				return (int)main.Invoke(null, new object[] { args });
			}
			finally
			{
				System.Console.SetOut(console);
				System.Console.SetError(error);
				output = writer.ToString();
			}
		}

		[Test]
		public void TheSchemasTypesAreCompiledIntoTheNamedAssembly()
		{
			string schema = Path.Combine(_folder, "Order.xsd");

			Assert.AreEqual(0, Run(out string output, schema, "/o:" + _folder, "/a:Orders.dll", "/n:Contoso.Orders", "/l:CS"), output);

			StringAssert.Contains("built into " + Path.Combine(_folder, "Orders.dll") + " successfully.", output);
			// Loading from the bytes leaves no open handle on the file, so TearDown can delete the
			// folder.
			Assembly assembly = Assembly.Load(File.ReadAllBytes(Path.Combine(_folder, "Orders.dll")));
			// The type's full name is the /n namespace plus the element name.
			Type order = assembly.GetType("Contoso.Orders.Order", true);
			Assert.AreEqual(typeof(int), order.GetProperty("Id").PropertyType);
		}

		[Test]
		public void WithoutASchemaTheUsageIsPrinted()
		{
			Assert.AreEqual(1, Run(out string output, "/o:" + _folder));

			StringAssert.Contains("Missing required argument 'Schema'.", output);
			StringAssert.Contains("csxsd.exe <schema>.xsd /o:<directory>", output);
			StringAssert.Contains("/namespace:<string>", output);
		}

		[Test]
		public void TheSchemasErrorsArePrinted()
		{
			// The replace changes both the opening and closing tags, so the XML stays well formed
			// but names an element the schema language does not have.
			File.WriteAllText(Path.Combine(_folder, "Bad.xsd"), OrderSchema.Replace("xs:sequence>", "xs:sequenceX>"));

			Assert.AreEqual(2, Run(out string output, Path.Combine(_folder, "Bad.xsd"), "/o:" + _folder));

			StringAssert.Contains("Errors building assembly", output);
			StringAssert.Contains("sequenceX", output);
			Assert.IsFalse(File.Exists(Path.Combine(_folder, "Bad.Schema.dll")));
		}
	}
}
