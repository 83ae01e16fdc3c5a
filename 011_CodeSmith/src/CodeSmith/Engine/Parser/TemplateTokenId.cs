/*
 * Numbers every token kind the template lexer produces, from 1 to 37, and implements the Actipro
 * token id provider contract. Ids can be range-checked, and reflection over the public fields
 * turns them back into names.
 */
using System.ComponentModel;
using System.Reflection;

using ActiproSoftware.Text.Lexing.Implementation;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenId : TokenIdProviderBase
	{
		/// <summary>
		/// The ids are contiguous; MinId and MaxId below assume this constant is the first and
		/// TemplateWhitespace the last.
		/// </summary>
		public	const	int		TemplateContentLineTerminator	=	1;
		public	const	int		TemplateContentWhitespace		=	2;
		public	const	int		TemplateContent					=	3;
		public	const	int		TemplateDirectiveStart			=	4;
		public	const	int		TemplateDirectiveEnd			=	5;
		/// <summary>
		/// TemplateTokenReader discards this id, TemplateExpressionEquals, both Dashes ids and
		/// TemplateWhitespace, so the grammar never receives them.
		/// </summary>
		public	const	int		TemplateDirectiveAt				=	6;
		public	const	int		TemplateCodeText				=	7;
		public	const	int		TemplateCodeStart				=	8;
		public	const	int		TemplateCodeEnd					=	9;
		public	const	int		TemplateExpressionText			=	10;
		public	const	int		TemplateExpressionStart			=	11;
		public	const	int		TemplateExpressionEnd			=	12;
		public	const	int		TemplateExpressionEquals		=	13;
		public	const	int		TemplateScriptStart				=	14;
		public	const	int		TemplateScriptEnd				=	15;
		public	const	int		TemplateScriptStartEndDelimiter	=	16;
		public	const	int		TemplateScriptText				=	17;
		public	const	int		TemplateScriptContentStart		=	18;
		public	const	int		TemplateScriptContentEnd		=	19;
		public	const	int		TemplateCommentText				=	20;
		public	const	int		TemplateCommentStart			=	21;
		public	const	int		TemplateCommentEnd				=	22;
		public	const	int		TemplateCommentDashes			=	23;
		public	const	int		TemplateIncludeStart			=	24;
		public	const	int		TemplateIncludeEnd				=	25;
		public	const	int		TemplateIncludeDashes			=	26;
		public	const	int		TemplateIncludePound			=	27;
		public	const	int		TemplateAttributeNameText		=	28;
		public	const	int		TemplateName					=	29;
		public	const	int		TemplateScriptEndTag			=	30;
		public	const	int		TemplateAttributeName			=	31;
		public	const	int		TemplateAttributeValueText		=	32;
		public	const	int		TemplateAttributeValueStart		=	33;
		public	const	int		TemplateAttributeValueEnd		=	34;
		public	const	int		TemplateAttributeQuotedValueStart	=	35;
		public	const	int		TemplateAttributeQuotedValueEnd	=	36;
		/// <summary>
		/// Adding a token after this one means MaxId must be changed as well, or ContainsId will
		/// reject the new id.
		/// </summary>
		public	const	int		TemplateWhitespace				=	37;

		public override int MinId
		{
			get { return TemplateContentLineTerminator; }
		}

		public override int MaxId
		{
			get { return TemplateWhitespace; }
		}

		/// <summary>
		/// For example, 37 is contained but 38 and 0 are not.
		/// </summary>
		public override bool ContainsId(int id)
		{
			return (id >= MinId && id <= MaxId);
		}

		public override string GetDescription(int id)
		{
			// A linear scan of the fields on every call; the first field whose value equals id
			// decides the result.
			foreach (FieldInfo fieldInfo in typeof(TemplateTokenId).GetFields())
			{
				if (id.Equals(fieldInfo.GetValue(null)))
				{
					object[] attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
					if (attributes.Length > 0)
						return ((DescriptionAttribute)attributes[0]).Description;
					return fieldInfo.Name;
				}
			}
			// Reached only when no constant has this value.
			return null;
		}

		public override string GetKey(int id)
		{
			// Unlike GetDescription, this always returns the field name and ignores any
			// DescriptionAttribute.
			foreach (FieldInfo fieldInfo in typeof(TemplateTokenId).GetFields())
			{
				if (id.Equals(fieldInfo.GetValue(null)))
					return fieldInfo.Name;
			}
			return null;
		}
	}
}
