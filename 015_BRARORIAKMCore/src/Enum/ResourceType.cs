using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 资源类型
    /// </summary>
    [Serializable]
    public enum ResourceType
    {
        /// <summary>
        /// 无资源类型
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// 文档柜
        /// </summary>
        [XmlEnum(Name = "7")]
        Cabinet = 7,

        /// <summary>
        /// 文件夹
        /// </summary>
        [XmlEnum(Name = "3")]
        Folder = 3,

        /// <summary>
        /// 文档
        /// </summary>
        [XmlEnum(Name = "1")]
        Document = 1
    }
}
