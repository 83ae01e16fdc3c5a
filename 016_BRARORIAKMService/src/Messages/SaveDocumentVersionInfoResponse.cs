/*
 * Returns the outcome of saving a document version. A nested body carries a single Guid result
 * inside the ResponseBase envelope.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 保存文档版本信息响应
    /// </summary>
    [DataContract]
    public class SaveDocumentVersionInfoResponse : ResponseBase
    {
        /// <summary>
        /// 获取或设置结果数据
        /// </summary>
        [DataMember]
        public SaveDocumentVersionInfoBody Body
        {
            get;
            set;
        }

        /// <summary>
        /// 保存文档版本信息响应消息体
        /// </summary>
        [DataContract]
        public class SaveDocumentVersionInfoBody
        {
            /// <summary>
            /// 获取或设置保存文档版本信息响应消息响应结果
            /// </summary>
            [DataMember]
            public Guid Result
            {
                // A Guid value type, so it is never null. A receiver cannot use null to tell that
                // nothing was saved.
                get;
                set;
            }
        }
    }
}
