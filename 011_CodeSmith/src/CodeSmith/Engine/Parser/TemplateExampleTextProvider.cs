/*
 * Supplies a fixed sample template that mixes a template comment, directives, expression and code
 * blocks, plain C# output and a script block.
 */
using ActiproSoftware.Text;

namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// This represents a provider that supplies an example text for template languages.
	/// </summary>
	public class TemplateExampleTextProvider : IExampleTextProvider
	{
		/// <summary>
		/// Gets the example text.
		/// </summary>
		/// <value>The example text.</value>
		public string ExampleText
		{
			get
			{
				// Lines end in "\r\n". Expression blocks sit inside a line comment, an XML
				// documentation comment, a generic argument and a verbatim string, so one sample
				// shows template markup nested in each kind of target-language text.
				return "<%-- Some comment --%>\r\n" +
					"<%@ Template Language=\"C#\" TargetLanguage=\"C#\" %>\r\n" +
					"<%@ Property Name=\"Blah\" Type=\"String\" %>\r\n" +
					"<%@ Property Name=\"SomeFlag\" Type=\"Boolean\" %>\r\n" +
					"<%@ Import Namespace=\"System.Collections.Generic\" %>\r\n" +
					"<%@ Import Namespace=\"System.Text\" %>\r\n" +
					"// some comment <%= DateTime.Now %>\r\n" +
					"public class Blah : SomeBlah<<%= Blah %>>\r\n" +
					"{\r\n" +
					"\tpublic string Test { get; set; }\r\n" +
					"<% if (SomeFlag) { %>\r\n" +
					"\t\r\n" +
					"\t/// <summary>\r\n" +
					"\t/// some xml comment <%= DateTime.Now %>\r\n" +
					"\t/// </summary>\r\n" +
					"\tpublic void Test2()\r\n" +
					"\t{\r\n" +
					"\t\tvar s = @\"some string <%= SomeMethod() %>\";\r\n" +
					"\t}\r\n" +
					"<% } %>\r\n" +
					"}\r\n" +
					"<script runat=\"template\">\r\n" +
					"string SomeMethod()\r\n" +
					"{\r\n" +
					"\tvar ints = new List<int>();\r\n" +
					"\tfor (int i = 0; i < 10; i++)\r\n" +
					"\t{\r\n" +
					"\t\tints.Add(i);\r\n" +
					"\t}\r\n" +
					"\r\n" +
					"\tvar builder = new StringBuilder();\r\n" +
					"\tforeach (var i2 in ints)\r\n" +
					"\t\tbuilder.Append(i2.ToString());\r\n" +
					"\t\r\n" +
					"\treturn builder.ToString();\r\n" +
					"}\r\n" +
					"</script>";
			}
		}
	}
}
