using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 获取处理已阅人工作列表查询条件类
    /// </summary>
    [DataContract]
    public class GetApprovedDocumentWorkItemListCriteria : CriteriaBase
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [DataMember]
        public Guid? UserID { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页显示数据量
        /// </summary>
        [DataMember]
        public int PageSize { get; set; }
    }
}
