/*
 * Data-contract filter for a paged prize list by name, validity flag and an effective-time window.
 */
#region

using System;

#endregion

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// Unlike IsValid, the two effective-time bounds are non-nullable DateTime, so an unsent bound
    /// arrives as DateTime.MinValue rather than null, and a consumer cannot tell it apart from a
    /// value that was set. Paging values default to 0 and are not range-checked here.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GetPrizeListCriteria : CriteriaBase
    {

        /// <summary>
        /// 名称
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool? IsValid { get; set; }

        /// <summary>
        /// 生效时间(From)
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime EffectiveTimeFrom { get; set; }

        /// <summary>
        /// 生效时间(To)
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime EffectiveTimeTo { get; set; }

        /// <summary>
        /// 页序号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页行数
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int PageSize { get; set; }
    }
}
