/*
 * Defines the "Template" syntax language. It registers a lexer, an example-text provider, a token
 * tagger provider and a parser as services on it, so code that uses this language can look up each
 * service by its type.
 */
using System.Collections.Concurrent;
using System.CodeDom;

using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;

namespace CodeSmith.Engine.Parser
{
    public class TemplateLanguage : SyntaxLanguage
    {
        public TemplateLanguage()
            : base("Template")
        {
            RegisterService(new TemplateLexer() as ILexer);
            RegisterService(new TemplateExampleTextProvider() as IExampleTextProvider);
            RegisterService(new TemplateTokenTaggerProvider());
            RegisterService(new TemplateParser() as IParser);
        }
    }
}
