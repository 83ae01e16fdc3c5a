/*
 * Wraps the criteria for listing document work items as the single Body data member of a request,
 * so a request sent without criteria carries a null Body.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取已审批通过的文档工作项列表的入口参数
    /// </summary>
    [DataContract]public class GetApprovedDocumentWorkItemListRequest:RequestBase 
    {
        private GetApprovedDocumentWorkItemListCriteria _criteria;
        /// <summary>
        /// 获取或设置已审批通过的文档工作项列表的查询条件
        /// </summary>
        [DataMember]
        public GetApprovedDocumentWorkItemListCriteria Body
        {
            get { return _criteria; }
            set { _criteria = value; }
        }
    }
}
