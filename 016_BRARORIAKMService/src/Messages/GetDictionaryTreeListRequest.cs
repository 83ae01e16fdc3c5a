/*
 * Wraps the criteria for a dictionary tree list as the single Body data member of a request
 * message, and Body stays null unless a caller assigns it.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取字典类型菜单树列表请求的消息协定
    /// </summary>
     [DataContract]public class GetDictionaryTreeListRequest:RequestBase 
    {
          private GetDictionaryTreeListCriteria _criteria;
        /// <summary>
        /// 获取字典类型菜单树列表的查询条件
        /// </summary>
        [DataMember]
        public GetDictionaryTreeListCriteria Body
        {
            get { return _criteria; }
            set { _criteria = value; }
        }
    }
}
