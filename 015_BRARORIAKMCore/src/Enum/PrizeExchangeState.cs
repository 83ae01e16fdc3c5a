using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 奖品兑换状态
    /// </summary>
    [DataContract]
    public enum PrizeExchangeState
    {
        /// <summary>
        /// 申请中
        /// </summary>
        [EnumMember]
        Applying,

        /// <summary>
        /// 已批准
        /// </summary>
        [EnumMember]
        Approved,

        /// <summary>
        /// 已拒绝
        /// </summary>
        [EnumMember]
        Rejected,

        /// <summary>
        /// 已兑换
        /// </summary>
        [EnumMember]
        Exchanged
    }
}
