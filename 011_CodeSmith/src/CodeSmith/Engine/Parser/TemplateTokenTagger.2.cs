/*
 * Maps token ids from the C# and VB lexers to the template's own classification types, so code
 * inside templates is coloured through one shared provider. Null tokens, and ids that neither
 * language's rules claim, fall through to the base TokenTagger.
 */
using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.VB.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenTagger : TokenTagger
	{
		public TemplateTokenTagger(ICodeDocument document)
			: base(document) { }

		/// <summary>
		/// Reads TemplateClassificationTypeProvider.Current on each access instead of holding a
		/// provider per tagger.
		/// </summary>
		public ITemplateClassificationTypeProvider ClassificationTypeProvider { get { return TemplateClassificationTypeProvider.Current; } }

		public override IClassificationType ClassifyToken(IToken token)
		{
			if (token != null)
			{
				int id = token.Id;
				// The C# predicates are tried before the VB ones, so an id that both sets claim is
				// classified by its C# rule. Verbatim strings are checked only on the C# side and
				// XML literals only on the VB side.
				if (CSharpTokenId.IsKeywordClassificationType(id)) { return ClassificationTypeProvider.Keyword; }
				else if (CSharpTokenId.IsIdentifierClassificationType(id)) { return ClassificationTypeProvider.Identifier; }
				else if (CSharpTokenId.IsCommentClassificationType(id)) { return ClassificationTypeProvider.Comment; }
				else if (CSharpTokenId.IsStringClassificationType(id)) { return ClassificationTypeProvider.String; }
				else if (CSharpTokenId.IsCSharpVerbatimStringClassificationType(id)) { return ClassificationTypeProvider.CSharpVerbatimString; }
				else if (CSharpTokenId.IsNumberClassificationType(id)) { return ClassificationTypeProvider.Number; }
				else if (CSharpTokenId.IsXmlDocumentationCommentClassificationType(id)) { return ClassificationTypeProvider.XmlDocumentationComment; }
				else if (CSharpTokenId.IsXmlDocumentationTagClassificationType(id)) { return ClassificationTypeProvider.XmlDocumentationTag; }
				else if (CSharpTokenId.IsPreprocessorKeywordClassificationType(id)) { return ClassificationTypeProvider.PreprocessorKeyword; }
				else if (VBTokenId.IsKeywordClassificationType(id)) { return ClassificationTypeProvider.Keyword; }
				else if (VBTokenId.IsIdentifierClassificationType(id)) { return ClassificationTypeProvider.Identifier; }
				else if (VBTokenId.IsCommentClassificationType(id)) { return ClassificationTypeProvider.Comment; }
				else if (VBTokenId.IsStringClassificationType(id)) { return ClassificationTypeProvider.String; }
				else if (VBTokenId.IsNumberClassificationType(id)) { return ClassificationTypeProvider.Number; }
				else if (VBTokenId.IsXmlDocumentationCommentClassificationType(id)) { return ClassificationTypeProvider.XmlDocumentationComment; }
				else if (VBTokenId.IsXmlDocumentationTagClassificationType(id)) { return ClassificationTypeProvider.XmlDocumentationTag; }
				else if (VBTokenId.IsPreprocessorKeywordClassificationType(id)) { return ClassificationTypeProvider.PreprocessorKeyword; }
				else if (VBTokenId.IsVBXmlLiteralClassificationType(id)) { return ClassificationTypeProvider.VBXmlLiteral; }
			}
			// Reached for a null token or for an id that no branch above matched.
			return base.ClassifyToken(token);
		}
	}
}
