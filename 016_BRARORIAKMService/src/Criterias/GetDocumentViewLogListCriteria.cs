/*
 * Carries the filter for a paged query of view-log entries. It holds one document identifier plus
 * a page position and a page size, is serialized as a data contract, and inherits whatever
 * CriteriaBase adds.
 */
#region

using System;

#endregion

namespace BRARORIA.KM.Service.Criterias
{
    [System.Runtime.Serialization.DataContract]
    public class GetDocumentViewLogListCriteria : CriteriaBase
    {


        /// <summary>
        /// 文档ID
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid DocumentID { get; set; }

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
