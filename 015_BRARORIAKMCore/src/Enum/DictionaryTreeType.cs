using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 字典树类型
    /// </summary>
    [DataContract]
    public enum DictionaryTreeType
    {
        /// <summary>
        /// 文档类别
        /// </summary>
        [EnumMember]
        DocumentCategary
    }
}
