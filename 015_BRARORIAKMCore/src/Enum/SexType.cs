using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 性别类型
    /// </summary>
    [DataContract]
    public enum SexType
    {
        /// <summary>
        /// 女
        /// </summary>
        [EnumMember(Value = "0")]
        Female,

        /// <summary>
        /// 男
        /// </summary>
        [EnumMember(Value = "1")]
        Male
    }
}
