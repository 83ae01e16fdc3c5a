#region

using System;

#endregion

namespace CodeSmith.Engine
{
    /// <summary>
    /// Specifies that a <see cref="CodeTemplate"/> property is required or optional.
    /// </summary>
    /// <remarks>
    ///		<para>
    ///		Used by the CodeTemplate class to determine whether a property is
    ///		required or optional when the owners of the CodeTemplates are considering 
    ///		it.  This attribute only applies to Public properities or fields on a
    ///		<see cref="CodeTemplate"/> derived class.
    ///		</para>
    ///		<para>
    ///     Properties marked Required can only be assigned a value inside a template.
    ///     Properties marked Optional can be assigned a value inside a template or when instaniating the template.
    ///		</para>
    /// </remarks>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    [Obsolete("The CodeTemplatePropertyAttribute has been deprecated, use the OptionalAttribute and the NotCheckedAttribute instead.")]
    public sealed class CodeTemplatePropertyAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// The option is fixed when the attribute is applied, and Value has no setter, so anything
        /// reading the attribute always sees this option. OptionalAttribute and NotCheckedAttribute
        /// replace this marker.
        /// </summary>
        public CodeTemplatePropertyAttribute(CodeTemplatePropertyOption value)
        {
            _value = value;
        }

        #endregion

        #region Private Members

        private CodeTemplatePropertyOption _value;

        #endregion

        public CodeTemplatePropertyOption Value
        {
            get { return _value; }
        }
    }
}
