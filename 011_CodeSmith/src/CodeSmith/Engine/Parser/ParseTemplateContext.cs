/*
 * Holds shared state for one template parse: the result that collects diagnostics, the host that
 * resolves paths, and the member names already claimed by directives. Warnings and errors both go
 * into Result.Errors and are told apart only by the last TemplateError argument, which is true for
 * warnings.
 */
using System.Collections.Generic;

using CodeSmith.Core.Extensions;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser
{
	public class ParseTemplateContext
	{
		public ParseTemplateContext(TemplateParseResult result, IEngineHost host)
		{
			Result = result;
			Host = host;
			// Names are compared without regard to case using invariant culture, so "Name" and
			// "name" collide.
			MemberNames = new HashSet<string>(System.StringComparer.InvariantCultureIgnoreCase);
		}

		public TemplateParseResult Result { get; protected set; }

		public IEngineHost Host { get; protected set; }

		public HashSet<string> MemberNames { get; protected set; }

		public void ReportWarning(ITemplateAstNode node, string description)
		{
			this.ReportWarning(node, string.Empty, description);
		}

		public void ReportWarning(ITemplateAstNode node, string number, string description)
		{
			this.Result.Errors.Add(new TemplateError(node, number, description, true));
		}

		public void ReportError(ITemplateAstNode node, string description)
		{
			this.ReportError(node, string.Empty, description);
		}

		public void ReportError(ITemplateAstNode node, string number, string description)
		{
			this.Result.Errors.Add(new TemplateError(node, number, description, false));
		}

		/// <summary>
		/// Resolves value against the directory of the template that owns the directive. If the
		/// host throws ArgumentException, the error is reported against the directive and null is
		/// returned.
		/// </summary>
		public string GetFullPath(DirectiveNode directive, string value, string attributeName)
		{
			try
			{
				return this.Host.GetFullPath(directive.GetTemplateNode().DirectoryName, value);
			}
			catch (System.ArgumentException ex)
			{
				string directiveName = !string.IsNullOrEmpty(directive.Value) ? directive.Value + " directive" : "Directive";
				this.ReportError(directive, $"{directiveName} {attributeName} attribute value \"{value}\" is not valid. {ex.Message}");
			}

			return null;
		}

		public bool ValidateDirectiveNameAttribute(DirectiveNode directive)
		{
			string directiveName = !string.IsNullOrEmpty(directive.Value) ? directive.Value + " directive" : "directive";
			var attributes = directive.GetAttributesAsDictionary();
			if (!attributes.ContainsKey("name"))
			{
				this.ReportError(directive, $"{directiveName} must contain a Name attribute.");
				return false;
			}

			string memberName = attributes["name"] != null ? attributes["name"].Trim() : null;

			// A duplicate name is reported but still returns true, because the name itself is well
			// formed; only a missing, blank or invalid identifier returns false.
			if (!string.IsNullOrWhiteSpace(memberName) && memberName.IsValidIdentifier())
			{
				if (this.MemberNames.Contains(memberName))
					this.ReportError(directive, $"Template already contains a directive named \"{memberName}\".");
				else
					this.MemberNames.Add(memberName);

				return true;
			}

			this.ReportError(directive, $"{directiveName} Name attribute value \"{memberName}\" is not a valid.");
			return false;
		}
	}
}
