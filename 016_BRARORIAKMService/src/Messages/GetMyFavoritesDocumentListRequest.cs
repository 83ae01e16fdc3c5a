/*
 * Wraps document list criteria as the single Body data member of this request. It reuses the
 * general GetDocumentListCriteria type rather than a criteria type of its own, and Body is null
 * until assigned.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取我收藏的文档列表(权限管控)入口参数
    /// </summary>
    [DataContract]public class GetMyFavoritesDocumentListRequest:RequestBase 
    {
        private GetDocumentListCriteria _criteria;
        /// <summary>
        /// 获取或设置我收藏的文档列表(权限管控)的查询条件
        /// </summary>
        [DataMember]
        public GetDocumentListCriteria Body
        {
            get { return _criteria; }
            set { _criteria = value; }
        }
    }
}
