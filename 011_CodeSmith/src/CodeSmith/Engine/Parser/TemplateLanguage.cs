/*
 * Defines the "Template" language and registers its lexer, example text, token tagger provider and
 * parser as services; ParseFile finds the parser through GetService<IParser>.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;

namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// This represents a template language definition.
	/// </summary>
	public class TemplateLanguage : SyntaxLanguage
	{
		public TemplateLanguage() 
			: base("Template")
		{
			this.RegisterService<ILexer>(new TemplateLexer());
			this.RegisterService<IExampleTextProvider>(new TemplateExampleTextProvider());
			this.RegisterService<TemplateTokenTaggerProvider>(new TemplateTokenTaggerProvider());
			this.RegisterService<IParser>(new TemplateParser());
		}
	}
}
