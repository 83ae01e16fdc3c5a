using System;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 表示所有者的类型
    /// </summary>
    [Serializable]
    public enum OwnerType
    {
        /// <summary>
        /// 机构
        /// </summary>
        [XmlEnum(Name = "0")]
        Organization = 0,

        /// <summary>
        /// 岗位
        /// </summary>
        [XmlEnum(Name = "1")]
        Post,

        /// <summary>
        /// 职位
        /// </summary>
        [XmlEnum(Name = "2")]
        Position,

        /// <summary>
        /// 用户
        /// </summary>
        [XmlEnum(Name = "3")]
        User
    }
}
