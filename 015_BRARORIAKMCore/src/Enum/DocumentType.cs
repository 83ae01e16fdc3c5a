using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 文档类型
    /// </summary>
    [DataContract]
    public enum DocumentType
    {
        /// <summary>
        /// 文件
        /// </summary>
        [EnumMember]
        File,

        /// <summary>
        /// 文档
        /// </summary>
        [EnumMember]
        Document
    }
}
