/*
 * Wraps the criteria for one document attachment's details as the request's single Body data
 * member, which is null until assigned.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档附件的详细信息请求的消息协定
    /// </summary>
    [DataContract]public class GetDocumentAttachmentInfoRequest:RequestBase 
    {
         /// <summary>
         /// Reached only through Body, and Body is the name that appears in the serialized message.
         /// </summary>
         private GetDocumentAttachmentInfoCriteria _criteria;

         /// <summary>
         /// 获取文档附件的详细信息的查询条件
         /// </summary>
        [DataMember]
        public GetDocumentAttachmentInfoCriteria Body
        {
            get { return _criteria; }
            set { _criteria = value; }
        }

  }
}
