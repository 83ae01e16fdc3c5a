using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 资源类型
    /// </summary>
    [DataContract]
    public enum PermissionResourceType
    {
        /// <summary>
        /// 无资源类型
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// 文档柜
        /// </summary>
        [EnumMember]
        Cabinet = 7,
        
        /// <summary>
        /// 文件夹
        /// </summary>
        [EnumMember]
        Folder = 3,
        
        /// <summary>
        /// 文档
        /// </summary>
        [EnumMember]
        Document = 1
    }
}
