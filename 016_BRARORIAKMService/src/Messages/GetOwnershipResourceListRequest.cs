/*
 * Wraps a GetOwnershipResourceListCriteria, with its resource id and optional user id, as the
 * single Body data member of the request, and Body is null unless assigned.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取有权限的资源列表请求的消息协定
    /// </summary>
    [DataContract]public class GetOwnershipResourceListRequest:RequestBase 
    {
        private GetOwnershipResourceListCriteria _criteria;

        /// <summary>
        /// 获取有权限的资源列表的查询条件
        /// </summary>
        [DataMember]
        public GetOwnershipResourceListCriteria Body
        {
            get { return _criteria; }
            set { _criteria = value; }
        }
  }
}
