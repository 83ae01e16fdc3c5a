using System;
using System.ComponentModel;
using System.Reflection;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;

namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// Defines the identifiers for tokens related to the Template language and provides related methods.
	/// </summary>
	public class TemplateTokenId : TokenIdProviderBase
	{
		#region Public Constants

		/// <summary>
		/// Represents the "TemplateContentLineTerminator" token (id = 1).
		/// </summary>
		public const int TemplateContentLineTerminator = 1;
		/// <summary>
		/// Represents the "TemplateContentWhitespace" token (id = 2).
		/// </summary>
		public const int TemplateContentWhitespace = 2;
		/// <summary>
		/// Represents the "TemplateContent" token (id = 3).
		/// </summary>
		public const int TemplateContent = 3;
		/// <summary>
		/// Represents the "TemplateDirectiveStart" token (id = 4).
		/// </summary>
		public const int TemplateDirectiveStart = 4;
		/// <summary>
		/// Represents the "TemplateDirectiveEnd" token (id = 5).
		/// </summary>
		public const int TemplateDirectiveEnd = 5;
		/// <summary>
		/// Represents the "TemplateDirectiveAt" token (id = 6).
		/// </summary>
		public const int TemplateDirectiveAt = 6;
		/// <summary>
		/// Represents the "TemplateCodeText" token (id = 7).
		/// </summary>
		public const int TemplateCodeText = 7;
		/// <summary>
		/// Represents the "TemplateCodeStart" token (id = 8).
		/// </summary>
		public const int TemplateCodeStart = 8;
		/// <summary>
		/// Represents the "TemplateCodeEnd" token (id = 9).
		/// </summary>
		public const int TemplateCodeEnd = 9;
		/// <summary>
		/// Represents the "TemplateExpressionText" token (id = 10).
		/// </summary>
		public const int TemplateExpressionText = 10;
		/// <summary>
		/// Represents the "TemplateExpressionStart" token (id = 11).
		/// </summary>
		public const int TemplateExpressionStart = 11;
		/// <summary>
		/// Represents the "TemplateExpressionEnd" token (id = 12).
		/// </summary>
		public const int TemplateExpressionEnd = 12;
		/// <summary>
		/// Represents the "TemplateExpressionEquals" token (id = 13).
		/// </summary>
		public const int TemplateExpressionEquals = 13;
		/// <summary>
		/// Represents the "TemplateScriptStart" token (id = 14).
		/// </summary>
		public const int TemplateScriptStart = 14;
		/// <summary>
		/// Represents the "TemplateScriptEnd" token (id = 15).
		/// </summary>
		public const int TemplateScriptEnd = 15;
		/// <summary>
		/// Represents the "TemplateScriptStartEndDelimiter" token (id = 16).
		/// </summary>
		public const int TemplateScriptStartEndDelimiter = 16;
		/// <summary>
		/// Represents the "TemplateScriptText" token (id = 17).
		/// </summary>
		public const int TemplateScriptText = 17;
		/// <summary>
		/// Represents the "TemplateScriptContentStart" token (id = 18).
		/// </summary>
		public const int TemplateScriptContentStart = 18;
		/// <summary>
		/// Represents the "TemplateScriptContentEnd" token (id = 19).
		/// </summary>
		public const int TemplateScriptContentEnd = 19;
		/// <summary>
		/// Represents the "TemplateCommentText" token (id = 20).
		/// </summary>
		public const int TemplateCommentText = 20;
		/// <summary>
		/// Represents the "TemplateCommentStart" token (id = 21).
		/// </summary>
		public const int TemplateCommentStart = 21;
		/// <summary>
		/// Represents the "TemplateCommentEnd" token (id = 22).
		/// </summary>
		public const int TemplateCommentEnd = 22;
		/// <summary>
		/// Represents the "TemplateCommentDashes" token (id = 23).
		/// </summary>
		public const int TemplateCommentDashes = 23;
		/// <summary>
		/// Represents the "TemplateIncludeStart" token (id = 24).
		/// </summary>
		public const int TemplateIncludeStart = 24;
		/// <summary>
		/// Represents the "TemplateIncludeEnd" token (id = 25).
		/// </summary>
		public const int TemplateIncludeEnd = 25;
		/// <summary>
		/// Represents the "TemplateIncludeDashes" token (id = 26).
		/// </summary>
		public const int TemplateIncludeDashes = 26;
		/// <summary>
		/// Represents the "TemplateIncludePound" token (id = 27).
		/// </summary>
		public const int TemplateIncludePound = 27;
		/// <summary>
		/// Represents the "TemplateAttributeNameText" token (id = 28).
		/// </summary>
		public const int TemplateAttributeNameText = 28;
		/// <summary>
		/// Represents the "TemplateName" token (id = 29).
		/// </summary>
		public const int TemplateName = 29;
		/// <summary>
		/// Represents the "TemplateScriptEndTag" token (id = 30).
		/// </summary>
		public const int TemplateScriptEndTag = 30;
		/// <summary>
		/// Represents the "TemplateAttributeName" token (id = 31).
		/// </summary>
		public const int TemplateAttributeName = 31;
		/// <summary>
		/// Represents the "TemplateAttributeValueText" token (id = 32).
		/// </summary>
		public const int TemplateAttributeValueText = 32;
		/// <summary>
		/// Represents the "TemplateAttributeValueStart" token (id = 33).
		/// </summary>
		public const int TemplateAttributeValueStart = 33;
		/// <summary>
		/// Represents the "TemplateAttributeValueEnd" token (id = 34).
		/// </summary>
		public const int TemplateAttributeValueEnd = 34;
		/// <summary>
		/// Represents the "TemplateAttributeQuotedValueStart" token (id = 35).
		/// </summary>
		public const int TemplateAttributeQuotedValueStart = 35;
		/// <summary>
		/// Represents the "TemplateAttributeQuotedValueEnd" token (id = 36).
		/// </summary>
		public const int TemplateAttributeQuotedValueEnd = 36;
		/// <summary>
		/// Represents the "TemplateWhitespace" token (id = 37).
		/// </summary>
		public const int TemplateWhitespace = 37;

		#endregion

		#region Methods
		/// <summary>
		/// Gets the minimum token id.
		/// </summary>
		public override int MinId
		{
			// Ids run contiguously from 1 to 37; ContainsId assumes there are no gaps between
			// MinId and MaxId.
			get { return TemplateTokenId.TemplateContentLineTerminator; }
		}

		/// <summary>
		/// Gets the maximum token id.
		/// </summary>
		public override int MaxId
		{
			// Must remain the highest constant; a token added past 37 needs this updated or
			// ContainsId rejects it.
			get { return TemplateTokenId.TemplateWhitespace; }
		}

		/// <summary>
		/// Returns a value indicating if the specified token id is defined by this provider.
		/// </summary>
		/// <param name="id">The id of the token to evaluate.</param>
		public override bool ContainsId(int id) {
			// Fast min and max verification
			if ((id < this.MinId) || (id > this.MaxId))
				return false;
			
			// Every id between 1 and 37 is treated as defined, valid only while the constants
			// leave no gaps.
			return true;
		}
		
		/// <summary>
		/// Gets the description of the specified token id.
		/// </summary>
		/// <param name="id">The id of the token to return.</param>
		/// <returns>A description of the specified token.</returns>
		/// <remarks>If a token does not exist for the specified id, this method returns a null (Nothing in Visual Basic) reference.</remarks>
		public override string GetDescription(int id) {
			// Reflection scans all public static fields of this class, so any extra such field
			// joins the lookup.
			Type t = typeof(TemplateTokenId);
			FieldInfo[] fieldList = t.GetFields(BindingFlags.Static | BindingFlags.Public);
			for (int i = 0; i < fieldList.Length; i++) {
				// The boxed value is matched with int.Equals, so only int-typed constants can ever
				// match.
				if (id.Equals(fieldList[i].GetValue(null))) {
					// Description
					object[] attributes = fieldList[i].GetCustomAttributes(typeof(DescriptionAttribute), false);
					// A DescriptionAttribute would replace the field name; none are present, so
					// descriptions equal keys today.
					if (attributes.Length > 0)
						return ((DescriptionAttribute)attributes[0]).Description;
					else
						return fieldList[i].Name;
				}
			}
			// Unknown ids return null instead of throwing.
			return null;
		}
		
		/// <summary>
		/// Gets the key of the specified token id.
		/// </summary>
		/// <param name="id">The id of the token to return.</param>
		/// <returns>The key of the specified token or a null (Nothing in Visual Basic) reference if not found.</returns>
		public override string GetKey(int id) {
			Type t = typeof(TemplateTokenId);
			FieldInfo[] fieldList = t.GetFields(BindingFlags.Static | BindingFlags.Public);
			for (int i = 0; i < fieldList.Length; i++) {
				// Returns the first field whose value matches; two constants sharing a value would
				// hide the second.
				if (id.Equals(fieldList[i].GetValue(null)))
					return fieldList[i].Name;
			}
			return null;
		}
		
		#endregion
	}
}
