#region

using System;

#endregion

namespace CodeSmith.Engine
{
    /// <summary>
    /// Specifies that a <see cref="CodeTemplate"/> property value is optional/
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionalAttribute : Attribute
    {
        /// <summary>
        /// A marker with no data; only its presence on a property matters.
        /// </summary>
        public OptionalAttribute()
        {
        }
    }
}
