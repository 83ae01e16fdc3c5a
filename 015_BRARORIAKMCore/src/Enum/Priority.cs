using System;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 优先级别
    /// </summary>
    [Serializable]
    public enum Priority
    {
        /// <summary>
        /// 正常
        /// </summary>
        [XmlEnum(Name = "3")]
        Normal = 3,

        /// <summary>
        /// 低
        /// </summary>
        [XmlEnum(Name = "1")]
        Low = 1,

        /// <summary>
        /// 高
        /// </summary>
        [XmlEnum(Name = "2")]
        High = 2
    }
}
