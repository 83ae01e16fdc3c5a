using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 用来计算积分的功能方法数据传送对象
    /// </summary>
    [DataContract]
    public class ScoreFunctionInfo
    {
        /// <summary>
        /// 该对象主键ID
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// 功能名称
        /// </summary>
        [DataMember]
        public string FunctionName { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        [DataMember]
        public int Score { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; }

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
