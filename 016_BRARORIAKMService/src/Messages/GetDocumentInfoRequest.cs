/*
 * Wraps GetDocumentInfoCriteria as the Body of a RequestBase message, so that document lookups
 * travel in the shared request envelope.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档信息请求
    /// </summary>
    [DataContract]
    public class GetDocumentInfoRequest : RequestBase
    {
        /// <summary>
        /// 获取或设置请求消息体
        /// </summary>
        [DataMember]
        public GetDocumentInfoCriteria Body
        {
            get;
            set;
        }
    }
}
