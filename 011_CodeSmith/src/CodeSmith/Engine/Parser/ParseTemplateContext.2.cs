/*
 * Holds the shared state of one template parse: the result that collects diagnostics, the host
 * that resolves paths, and a case-insensitive set of directive names already claimed. Parsing code
 * reports problems through the warning and error helpers. Each helper wraps the problem as a
 * parse-type TemplateError over the node's span and adds it to Result.Errors. The directive
 * helpers report their failures here instead of throwing. Duplicate names are only caught among
 * directives checked through the same context.
 */
using System;
using System.Collections.Generic;
using CodeSmith.Core.Component;
using ActiproSoftware.Text;
using CodeSmith.Core.BatchParser;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.Util;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Util;

namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// The context of a template parsing process.
	/// This class holds the parse result, the host and the member names declared so far.
	/// </summary>
	public class ParseTemplateContext
	{
        public ParseTemplateContext(TemplateParseResult result, IEngineHost host)
        {
	        Result = result;
            Host = host;
            // Case-insensitive, so names "Foo" and "foo" count as the same member.
            MemberNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        }

        public TemplateParseResult Result { get; protected set; }

        public IEngineHost Host { get; protected set; }

        public HashSet<string> MemberNames { get; protected set; }

        public void ReportWarning(ITemplateAstNode node, string description)
        {
	        ReportWarning(node, string.Empty, description);
        }

        public void ReportWarning(ITemplateAstNode node, string number, string description)
        {
            Result.Errors.Add(new TemplateError(node, number, description, true));
        }

        public void ReportError(ITemplateAstNode node, string description)
        {
            ReportError(node, String.Empty, description);
        }

        public void ReportError(ITemplateAstNode node, string number, string description)
        {
            Result.Errors.Add(new TemplateError(node, number, description, false));
        }

        public string GetFullPath(DirectiveNode directive, string value, string attributeName)
        {
            try
            {
                // A relative value resolves against the directory of the template that owns the
                // directive. If the host throws ArgumentException, the method reports an error and
                // returns null, so callers must check for null.
                return Host.GetFullPath(directive.GetTemplateNode().DirectoryName, value);
            }
            catch (ArgumentException ex)
            {
                // For a directive whose Value is "Register" and an attribute "Src", the message
                // begins "Register directive Src attribute value".
                string ed = !string.IsNullOrEmpty(directive.Value) ? directive.Value + " directive" : "Directive";

                ReportError(directive, string.Format("{0} {1} attribute value \"{2}\" is not valid. {3}", ed, attributeName, value, ex.Message));
            }

            return null;
        }

        public bool ValidateDirectiveNameAttribute(DirectiveNode directive)
        {
            string ed = !string.IsNullOrEmpty(directive.Value) ? directive.Value + " directive" : "directive";

            var dic = directive.GetAttributesAsDictionary();

            if (!dic.ContainsKey("name"))
            {
                ReportError(directive, ed + " must contain a Name attribute.");

                return false;
            }

            // Trimmed so surrounding spaces don't fail the identifier check; a present but null
            // value stays null and is rejected below.
            var name = dic["name"] != null ? dic["name"].Trim() : null;

            if (string.IsNullOrWhiteSpace(name) || !name.IsValidIdentifier())
            {
                ReportError(directive, string.Format("{0} Name attribute value \"{1}\" is not a valid.", ed, name));

                return false;
            }

            // False comes back only for a missing or malformed name. A duplicate is reported but
            // still returns true, and only the first use of a name is recorded.
            if (MemberNames.Contains(name))
                ReportError(directive, string.Format("Template already contains a directive named \"{0}\".", name));
            else
                MemberNames.Add(name);


            return true;
        }
	}
}
