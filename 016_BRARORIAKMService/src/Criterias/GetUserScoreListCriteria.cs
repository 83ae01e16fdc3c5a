/*
 * Data-contract filter for a paged list tied to one user, keyed by a non-nullable user identifier
 * plus page index and size; the paging values default to 0 if omitted and are not checked here.
 */
#region

using System;

#endregion

namespace BRARORIA.KM.Service.Criterias
{
    [System.Runtime.Serialization.DataContract]
    public class GetUserScoreListCriteria : CriteriaBase
    {
        /// <summary>
        /// 用户编号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid UserID { get; set; }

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
