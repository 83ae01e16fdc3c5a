using System;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 容器类型
    /// </summary>
    [Serializable]
    public enum FolderType
    {
        /// <summary>
        /// 虚拟文档柜
        /// </summary>
        [XmlEnum(Name = "0")]
        Cabinet,

        /// <summary>
        /// 虚拟文件夹
        /// </summary>
        [XmlEnum(Name = "1")]
        Folder
    }
}
