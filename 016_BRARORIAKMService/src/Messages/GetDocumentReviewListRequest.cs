/*
 * Wraps the criteria for a document review list as the single Body data member of a request, and
 * Body stays null unless a caller sets it.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档评论列表请求的消息协定
    /// </summary>
    [DataContract]public class GetDocumentReviewListRequest:RequestBase 
    {
         private GetDocumentReviewListCriteria _criteria;
        /// <summary>
        /// 获取文档评论列表的查询条件
        /// </summary>
        [DataMember]
        public GetDocumentReviewListCriteria Body
        {
            get { return _criteria; }
            set { _criteria = value; }
        }
    }
}
