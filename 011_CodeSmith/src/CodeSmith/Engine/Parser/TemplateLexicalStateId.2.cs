using System;
using System.ComponentModel;
using System.Reflection;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;

namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// Defines the identifiers for lexical states related to the Template language and provides related methods.
	/// </summary>
	public class TemplateLexicalStateId : LexicalStateIdProviderBase
	{
		#region Public Constants

		/// <summary>
		/// Represents the "Default" lexical state (id = 1).
		/// </summary>
		public const int Default = 1;
		/// <summary>
		/// Represents the "TemplateDirective" lexical state (id = 2).
		/// </summary>
		public const int TemplateDirective = 2;
		/// <summary>
		/// Represents the "TemplateCode" lexical state (id = 3).
		/// </summary>
		public const int TemplateCode = 3;
		/// <summary>
		/// Represents the "TemplateExpression" lexical state (id = 4).
		/// </summary>
		public const int TemplateExpression = 4;
		/// <summary>
		/// Represents the "TemplateScript" lexical state (id = 5).
		/// </summary>
		public const int TemplateScript = 5;
		/// <summary>
		/// Represents the "TemplateScriptContent" lexical state (id = 6).
		/// </summary>
		public const int TemplateScriptContent = 6;
		/// <summary>
		/// Represents the "TemplateComment" lexical state (id = 7).
		/// </summary>
		public const int TemplateComment = 7;
		/// <summary>
		/// Represents the "TemplateInclude" lexical state (id = 8).
		/// </summary>
		public const int TemplateInclude = 8;
		/// <summary>
		/// Represents the "TemplateAttributeName" lexical state (id = 9).
		/// </summary>
		public const int TemplateAttributeName = 9;
		/// <summary>
		/// Represents the "TemplateAttributeValue" lexical state (id = 10).
		/// </summary>
		public const int TemplateAttributeValue = 10;
		/// <summary>
		/// Represents the "TemplateAttributeDoubleQuotedValue" lexical state (id = 11).
		/// </summary>
		public const int TemplateAttributeDoubleQuotedValue = 11;

		#endregion

		#region Methods
		/// <summary>
		/// Gets the minimum lexical state id.
		/// </summary>
		public override int MinId
		{
			// Ids run contiguously from Default up to TemplateAttributeDoubleQuotedValue;
			// ContainsId relies on there being no gaps between MinId and MaxId.
			get { return TemplateLexicalStateId.Default; }
		}

		/// <summary>
		/// Gets the maximum lexical state id.
		/// </summary>
		public override int MaxId
		{
			// Must stay the highest constant; a new state added after it would fall outside
			// ContainsId until this is updated.
			get { return TemplateLexicalStateId.TemplateAttributeDoubleQuotedValue; }
		}

		/// <summary>
		/// Returns a value indicating if the specified lexical state id is defined by this provider.
		/// </summary>
		/// <param name="id">The id of the lexical state to evaluate.</param>
		public override bool ContainsId(int id) {
			// Fast min and max verification
			if ((id < this.MinId) || (id > this.MaxId))
				return false;
			
			// Any id inside the range counts as defined, which holds only while the constants 1
			// through 11 stay gap-free.
			return true;
		}
		
		/// <summary>
		/// Gets the description of the specified lexical state id.
		/// </summary>
		/// <param name="id">The id of the lexical state to return.</param>
		/// <returns>A description of the specified lexical state.</returns>
		/// <remarks>If a lexical state does not exist for the specified id, this method returns a null (Nothing in Visual Basic) reference.</remarks>
		public override string GetDescription(int id) {
			// Reflection scans every public static field, so every such field added to this class
			// takes part in the id lookup.
			Type t = typeof(TemplateLexicalStateId);
			FieldInfo[] fieldList = t.GetFields(BindingFlags.Static | BindingFlags.Public);
			for (int i = 0; i < fieldList.Length; i++) {
				// The boxed field value is compared with Equals, so only int fields match; a const
				// of another type, such as long, would never equal the id.
				if (id.Equals(fieldList[i].GetValue(null))) {
					// Description
					object[] attributes = fieldList[i].GetCustomAttributes(typeof(DescriptionAttribute), false);
					// A DescriptionAttribute on the constant overrides the field name; none are
					// applied here, so the name is returned.
					if (attributes.Length > 0)
						return ((DescriptionAttribute)attributes[0]).Description;
					else
						return fieldList[i].Name;
				}
			}
			// Ids outside the constants fall through to null rather than throwing.
			return null;
		}
		
		/// <summary>
		/// Gets the key of the specified lexical state id.
		/// </summary>
		/// <param name="id">The id of the lexical state to return.</param>
		/// <returns>The key of the specified lexical state or a null (Nothing in Visual Basic) reference if not found.</returns>
		public override string GetKey(int id) {
			Type t = typeof(TemplateLexicalStateId);
			FieldInfo[] fieldList = t.GetFields(BindingFlags.Static | BindingFlags.Public);
			for (int i = 0; i < fieldList.Length; i++) {
				// The key is always the field name, ignoring any DescriptionAttribute; duplicate
				// values would return the first field found.
				if (id.Equals(fieldList[i].GetValue(null)))
					return fieldList[i].Name;
			}
			return null;
		}
		
		#endregion
	}
}
