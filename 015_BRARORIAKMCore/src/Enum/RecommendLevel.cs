using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 推荐级别
    /// </summary>
    [DataContract]
    public enum RecommendLevel
    {
        /// <summary>
        /// 0
        /// </summary>
        [EnumMember(Value = "0")]
        Zero,

        /// <summary>
        /// 1
        /// </summary>
        [EnumMember(Value = "1")]
        One,

        /// <summary>
        /// 2
        /// </summary>
        [EnumMember(Value = "2")]
        Tow,

        /// <summary>
        /// 3
        /// </summary>
        [EnumMember(Value = "3")]
        Three,

        /// <summary>
        /// 4
        /// </summary>
        [EnumMember(Value = "4")]
        Four,

        /// <summary>
        /// 5
        /// </summary>
        [EnumMember(Value = "5")]
        Five
    }
}
