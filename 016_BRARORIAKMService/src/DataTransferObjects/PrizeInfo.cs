using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 奖品信息数据传送对象
    /// </summary>
    [DataContract]
    public class PrizeInfo
    {
        /// <summary>
        /// 该对象主键ID
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }
        
        /// <summary>
        /// 奖品名称
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 奖品描述
        /// </summary>
        [DataMember]
        public string Desc { get; set; }

        /// <summary>
        /// 本地图片路径
        /// </summary>
        [DataMember]
        public string ImagePath { get; set; }

        /// <summary>
        /// 奖品积分
        /// </summary>
        [DataMember]
        public int Score { get; set; }

        /// <summary>
        /// 剩余数量
        /// </summary>
        [DataMember]
        public int Number { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; }

        /// <summary>
        /// 有效期起始时间
        /// </summary>
        [DataMember]
        public DateTime EffectiveTimeFrom { get; set; }

        /// <summary>
        /// 有效期结束时间
        /// </summary>
        [DataMember]
        public DateTime EffectiveTimeTo { get; set; }

        /// <summary>
        /// 添加人
        /// </summary>
        [DataMember]
        public Guid AddUser { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        [DataMember]
        public DateTime AddTime { get; set; }
    }
}
