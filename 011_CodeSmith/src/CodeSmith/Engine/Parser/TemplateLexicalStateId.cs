/*
 * Defines the integer ids of the template lexer's lexical states and implements the Actipro
 * lexical state id contract over them. The ids run without gaps from 1 to 11, so MinId and MaxId
 * bound the whole set. GetDescription and GetKey turn an id back into a name by scanning this
 * class's public fields with reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using ActiproSoftware.Text.Lexing.Implementation;

namespace CodeSmith.Engine.Parser
{
	public class TemplateLexicalStateId : LexicalStateIdProviderBase
	{
		public	const	int		Default								=	1;
		public	const	int		TemplateDirective					=	2;
		public	const	int		TemplateCode						=	3;
		public	const	int		TemplateExpression					=	4;
		public	const	int		TemplateScript						=	5;
		public	const	int		TemplateScriptContent				=	6;
		public	const	int		TemplateComment						=	7;
		public	const	int		TemplateInclude						=	8;
		public	const	int		TemplateAttributeName				=	9;
		public	const	int		TemplateAttributeValue				=	10;
		public	const	int		TemplateAttributeDoubleQuotedValue	=	11;

		/// <summary>
		/// MinId and MaxId must name the first and last constants; a constant added past 11 also
		/// needs MaxId moved.
		/// </summary>
		public override int MinId
        {
            get { return Default; }
        }

        public override int MaxId
        {
            get { return TemplateAttributeDoubleQuotedValue; }
        }

        /// <summary>
        /// A plain range test, which is correct only while the ids stay contiguous; a gap would
        /// still be reported as contained.
        /// </summary>
        public override bool ContainsId(int id)
        {
            return (id >= MinId && id <= MaxId);
        }

        public override string GetDescription(int id)
        {
            foreach (FieldInfo fieldInfo in typeof(TemplateLexicalStateId).GetFields())
            {
                // Equals on the int boxes the field value for comparison, so only an int field
                // with the same value matches.
                if (id.Equals(fieldInfo.GetValue(null)))
                {
                    object[] attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    // None of the constants here carry a DescriptionAttribute, so the field name
                    // is what comes back.
                    if (attributes.Length > 0)
                        return ((DescriptionAttribute)attributes[0]).Description;

                    return fieldInfo.Name;
                }
            }

            // Ids with no matching constant, such as 0 or 12, yield null.
            return null;
        }

        public override string GetKey(int id)
        {
            foreach (FieldInfo fieldInfo in typeof(TemplateLexicalStateId).GetFields())
            {
                if (id.Equals(fieldInfo.GetValue(null)))
                    return fieldInfo.Name;
            }

            return null;
        }
    }
}
