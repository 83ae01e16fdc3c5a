using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 积分类型
    /// </summary>
    [DataContract]
    public enum ScoreType
    {
        /// <summary>
        /// 获得积分
        /// </summary>
        [EnumMember]
        Gain,

        /// <summary>
        /// 消费积分
        /// </summary>
        [EnumMember]
        Consume
    }
}
