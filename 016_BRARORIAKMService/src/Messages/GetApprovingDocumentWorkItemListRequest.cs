using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取处理拟稿人工作列表请求对象
    /// </summary>
    [DataContract]
    public class GetApprovingDocumentWorkItemListRequest : RequestBase
    {
        /// <summary>
        /// 消息实体内容
        /// </summary>
        [DataMember]
        public GetApprovingDocumentWorkItemListCriteria Body { get; set; }
    }
}
