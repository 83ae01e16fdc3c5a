using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using NUnit.Framework;

namespace CodeSmith.Engine.Tests
{
	[TestFixture]
	public class ParserTests
	{
		/// <summary>Parses as the engine does (Extensions.Parse): a document's reader, the file path as key.</summary>
		private static LLParseData Parse(string text)
		{
			var parser = new TemplateParser();
			var document = new CodeDocument();
			document.SetText(text);
			var request = new ParseRequest("/t/test.cst", document.CurrentSnapshot.GetReader(0).BufferReader, parser, document);
			return (LLParseData)parser.Parse(request);
		}

		private static List<ITemplateAstNode> Items(LLParseData data)
		{
			return ((TemplateNode)data.Ast).Children.Where(n => !(n is WhitespaceNode || n is LineTerminatorNode)).ToList();
		}

		private static string Errors(LLParseData data)
		{
			return string.Join("; ", data.Errors.Select(e => $"{e.PositionRange.StartPosition.DisplayLine}: {e.Description}"));
		}

		[Test]
		public void ParsesEveryConstructIntoTheTree()
		{
			var data = Parse(
				"<%-- header --%>\r\n" +
				"<%@ Template Language=\"C#\" TargetLanguage=\"Text\" %>\r\n" +
				"Hello <%= Name %>!\r\n" +
				"<% if (on) { %>yes<% } %>\r\n" +
				"<!-- #include file=\"part.cst\" -->\r\n" +
				"<script runat=\"template\">\r\n" +
				"string Name = \"x\";\r\n" +
				"<!-- #include file=\"members.cs\" -->\r\n" +
				"</script>\r\n");

			Assert.That(Errors(data), Is.Empty);
			var items = Items(data);
			Assert.That(items.Select(n => n.GetType().Name), Is.EqualTo(new[]
			{
				"CommentNode", "DirectiveNode", "ContentNode", "ExpressionNode", "ContentNode",
				"CodeBlockNode", "ContentNode", "CodeBlockNode", "IncludeNode", "MethodBlockNode"
			}));
			Assert.That(items.Select(n => n.Value), Is.EqualTo(new[]
			{
				" header ", "Template", "Hello", " Name ", "!", " if (on) { ", "yes", " } ", "part.cst", null
			}));

			var directive = (DirectiveNode)items[1];
			Assert.That(directive.GetAttributesAsDictionary(), Is.EqualTo(new Dictionary<string, string> { { "Language", "C#" }, { "TargetLanguage", "Text" } }));
			Assert.That(directive.StartPosition.DisplayLine, Is.EqualTo(2));

			var script = items[9];
			Assert.That(script.Children.Select(n => n.GetType().Name), Is.EqualTo(new[] { "MethodBlockContentNode", "IncludeNode", "MethodBlockContentNode" }));
			Assert.That(script.Children[0].Value, Is.EqualTo("\r\nstring Name = \"x\";\r\n"));
			Assert.That(script.Children[1].Value, Is.EqualTo("members.cs"));
			Assert.That(script.Children[1].Parent, Is.SameAs(script));

			Assert.That(items[3].StartPosition.DisplayLine, Is.EqualTo(3));
			Assert.That(items[3].StartPosition.DisplayCharacter, Is.EqualTo(7));
			Assert.That(items[3].FilePath, Is.EqualTo("/t/test.cst"));
		}

		[Test]
		public void AttributeValueForms()
		{
			var data = Parse("<%@ Property Name=Size Default=\"say \"\"hi\"\"\" Description=\"\" Optional = \"True\" %>");

			Assert.That(Errors(data), Is.Empty);
			Assert.That(((DirectiveNode)Items(data)[0]).GetAttributesAsDictionary(), Is.EqualTo(new Dictionary<string, string>
			{
				{ "Name", "Size" }, { "Default", "say \"hi\"" }, { "Description", "" }, { "Optional", "True" }
			}));
		}

		[Test]
		public void TextThatOnlyLooksLikeATagStaysContent()
		{
			var data = Parse("<%@ Template %>a <%% b <!-- c --> <script>d</script> <% = e %>");

			Assert.That(Errors(data), Is.Empty);
			var items = Items(data);
			Assert.That(items.Last(), Is.InstanceOf<ExpressionNode>());
			Assert.That(items.Last().Value, Is.EqualTo(" e "));
			Assert.That(items.Skip(1).Take(items.Count - 2), Is.All.InstanceOf<ContentNode>());
			Assert.That(string.Concat(((TemplateNode)data.Ast).Children.Skip(1).Take(((TemplateNode)data.Ast).Children.Count - 2).Select(n => n.Value)),
				Is.EqualTo("a <%% b <!-- c --> <script>d</script> "));
		}

		[Test]
		public void MissingAttributeValueIsReportedAndTheDirectiveKept()
		{
			var data = Parse("<%@ Template Language=\"C#\" %>\n<%@ Property Type Name=\"X\" %>\nafter");

			Assert.That(Errors(data), Is.EqualTo("2: '=\"' or '=' expected."));
			Assert.That(data.Errors.Single().PositionRange.StartPosition.DisplayCharacter, Is.EqualTo(19));
			var items = Items(data);
			Assert.That(((DirectiveNode)items[1]).GetAttributesAsDictionary()["Name"], Is.EqualTo("X"));
			Assert.That(items.Last().Value, Is.EqualTo("after"));
		}

		[Test]
		public void BrokenItemIsReportedAndParsingGoesOn()
		{
			var data = Parse("<%@ Template %>\n<%----%> <%= x %>\n<script runat=\"template\">\nint y;");

			Assert.That(Errors(data), Is.EqualTo("2: 'TemplateCommentText' expected.; 4: '</script' expected."));
			Assert.That(Items(data).Select(n => n.GetType().Name), Is.EqualTo(new[] { "DirectiveNode", "ExpressionNode" }));
		}

		[Test]
		public void OnlyCommentsAndWhitespaceMayPrecedeDirectives()
		{
			var data = Parse("<%-- c --%>\n  \nHi <%= a %>\n<% b(); %><script runat=\"template\">int c;</script>\n<%@ Template %>\nbody");

			Assert.That(Errors(data), Is.EqualTo(
				"4: Template code can't appear before template directives.; " +
				"4: Template code can't appear before template directives.; " +
				"3: Template expressions can't appear before template directives.; " +
				"3: Template content can't appear before template directives."));
		}

		[Test]
		public void UnlexableTextAtTheEndIsReported()
		{
			var data = Parse("<%@ Template %>\ntext <%");

			Assert.That(Errors(data), Is.EqualTo("2: Unexpected '<'."));
			Assert.That(Items(data).Last().Value, Is.EqualTo("text"));
		}
	}
}
