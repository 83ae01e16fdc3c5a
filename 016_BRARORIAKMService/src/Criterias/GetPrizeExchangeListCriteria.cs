/*
 * Data-contract filter for a paged list of prize exchanges. It narrows optionally by user, prize,
 * state and an exchange-time window, and takes page index and size as plain ints.
 */
#region

using System;
using BRARORIA.KM.Core.Enum;

#endregion

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// UserID, PrizeID, State and both time bounds are nullable, so each filter and each end of the
    /// window can be omitted on its own. PageIndex and PageSize arrive as 0 when not sent, and
    /// nothing here checks their range or that From precedes To.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GetPrizeExchangeListCriteria : CriteriaBase
    {
        /// <summary>
        /// 用户编号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid? UserID { get; set; }

        /// <summary>
        /// 奖品编号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid? PrizeID { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public PrizeExchangeState? State { get; set; }

        /// <summary>
        /// 时间时间From
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime? ExchangeTimeFrom { get; set; }

        /// <summary>
        /// 时间时间To
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime? ExchangeTimeTo { get; set; }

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
