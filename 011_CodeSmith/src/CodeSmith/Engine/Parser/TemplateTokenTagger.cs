/*
 * Maps token ids from embedded C# and VB lexing onto the shared template classification types, so
 * both languages use the same highlighting styles. The C# tests run first, then the VB tests, and
 * the first match wins. Null tokens and ids that match no category fall through to the base
 * tagger.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging.Implementation;

using CodeSmith.Core.Component;

using sc = ActiproSoftware.Text.Languages.CSharp.Implementation.CSharpTokenId;
using vb = ActiproSoftware.Text.Languages.VB.Implementation.VBTokenId;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenTagger : TokenTagger
	{
		public TemplateTokenTagger(ICodeDocument document) : base(document) { }

		/// <summary>
		/// Read from TemplateClassificationTypeProvider.Current on every access, so replacing
		/// Current changes the classifications returned afterwards.
		/// </summary>
		public ITemplateClassificationTypeProvider ClassificationTypeProvider => TemplateClassificationTypeProvider.Current;

		public override IClassificationType ClassifyToken(IToken token)
		{
			if (token != null)
			{
				// The checks see only the int id, not which language produced the token, so their
				// order decides the result for any id that more than one test accepts.
				int tokenId = token.Id;
				if (sc.IsKeywordClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Keyword;
				}

				if (sc.IsIdentifierClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Identifier;
				}

				if (sc.IsCommentClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Comment;
				}

				if (sc.IsStringClassificationType(tokenId))
				{
					return ClassificationTypeProvider.String;
				}

				// Verbatim strings are tested only on the C# side; the VB side adds XML literals
				// instead.
				if (sc.IsCSharpVerbatimStringClassificationType(tokenId))
				{
					return ClassificationTypeProvider.CSharpVerbatimString;
				}

				if (sc.IsNumberClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Number;
				}

				if (sc.IsXmlDocumentationCommentClassificationType(tokenId))
				{
					return ClassificationTypeProvider.XmlDocumentationComment;
				}

				if (sc.IsXmlDocumentationTagClassificationType(tokenId))
				{
					return ClassificationTypeProvider.XmlDocumentationTag;
				}

				if (sc.IsPreprocessorKeywordClassificationType(tokenId))
				{
					return ClassificationTypeProvider.PreprocessorKeyword;
				}

				// vb.Syntax

				if (vb.IsKeywordClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Keyword;
				}

				if (vb.IsIdentifierClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Identifier;
				}

				if (vb.IsCommentClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Comment;
				}

				if (vb.IsStringClassificationType(tokenId))
				{
					return ClassificationTypeProvider.String;
				}

				if (vb.IsNumberClassificationType(tokenId))
				{
					return ClassificationTypeProvider.Number;
				}

				if (vb.IsXmlDocumentationCommentClassificationType(tokenId))
				{
					return ClassificationTypeProvider.XmlDocumentationComment;
				}

				if (vb.IsXmlDocumentationTagClassificationType(tokenId))
				{
					return ClassificationTypeProvider.XmlDocumentationTag;
				}

				if (vb.IsPreprocessorKeywordClassificationType(tokenId))
				{
					return ClassificationTypeProvider.PreprocessorKeyword;
				}

				if (vb.IsVBXmlLiteralClassificationType(tokenId))
				{
					return ClassificationTypeProvider.VBXmlLiteral;
				}
			}

			// Also handles null tokens and any template token that no C# or VB test recognised.
			return base.ClassifyToken(token);
		}
	}
}
