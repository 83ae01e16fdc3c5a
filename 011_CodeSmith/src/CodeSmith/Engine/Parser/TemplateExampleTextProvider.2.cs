/*
 * Supplies a fixed sample template that covers each template construct: a template comment,
 * Template, Property and Import directives, and <%= %> expressions inside code comments, generic
 * arguments and a verbatim string. It also includes a <% %> code block around conditional output
 * and a <script runat="template"> method block.
 */
using ActiproSoftware.Text;

namespace CodeSmith.Engine.Parser
{
	public class TemplateExampleTextProvider : IExampleTextProvider
	{
		public string ExampleText
		{
			get
			{
				// Because the string is verbatim, each doubled quote stands for one quote, and the
				// line breaks and tabs are part of the sample text.
				return @"<%-- Some comment --%>
<%@ Template Language=""C#"" TargetLanguage=""C#"" %>
<%@ Property Name=""Blah"" Type=""String"" %>
<%@ Property Name=""SomeFlag"" Type=""Boolean"" %>
<%@ Import Namespace=""System.Collections.Generic"" %>
<%@ Import Namespace=""System.Text"" %>
// some comment <%= DateTime.Now %>
public class Blah : SomeBlah<<%= Blah %>>
{
	public string Test { get; set; }
<% if (SomeFlag) { %>
	
	/// <summary>
	/// some xml comment <%= DateTime.Now %>
	/// </summary>
	public void Test2()
	{
		var s = @""some string <%= SomeMethod() %>"";
	}
<% } %>
}
<script runat=""template"">
string SomeMethod()
{
	var ints = new List<int>();
	for (int i = 0; i < 10; i++)
	{
		ints.Add(i);
	}

	var builder = new StringBuilder();
	foreach (var i2 in ints)
		builder.Append(i2.ToString());
	
	return builder.ToString();
}
</script>";
			}
		}
	}
}
