#region

using System;

#endregion

namespace CodeSmith.Engine
{
    /// <summary>
    /// Specifies that any changes made internally to a <see cref="CodeTemplate"/> property value will not be checked.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotCheckedAttribute : Attribute
    {
        /// <summary>
        /// A marker with no data; its presence on a property is the whole signal.
        /// </summary>
        public NotCheckedAttribute()
        {
        }
    }
}
