/*
 * Returns a single DocumentInfo as the Body inside the shared ResponseBase envelope. The Body is
 * null when no document has been assigned.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档信息响应
    /// </summary>
    [DataContract]
    public class GetDocumentInfoResponse : ResponseBase
    {
        /// <summary>
        /// 获取或设置结果数据
        /// </summary>
        [DataMember]
        public DocumentInfo Body
        {
            get;
            set;
        }
    }
}
