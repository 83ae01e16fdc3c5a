/*
 * Returns replies to document reviews. A nested body holds the list of replies and a separate
 * count inside the ResponseBase envelope.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;
namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档评论回复列表响应消息
    /// </summary>
    [DataContract]
    public class GetDocumentReviewReplyListResponse : ResponseBase
    {
        /// <summary>
        /// 获取或设置结果数据
        /// </summary>
        [DataMember]
        public GetDocumentReviewReplyListBody Body
        {
            get;
            set;

        }

        /// <summary>
        /// 获取文档评论回复列表响应消息体
        /// </summary>
        [DataContract]
        public class GetDocumentReviewReplyListBody
        {
            /// <summary>
            /// 获取或设置查询结果
            /// </summary>
            [DataMember]
            public List<DocumentReviewInfo.ReviewReplyInfo> Result
            {
                // The element type is ReviewReplyInfo, nested inside DocumentReviewInfo, so its
                // shape follows that outer type.
                get;
                set;
            }

            /// <summary>
            /// 获取或设置查询结果数量
            /// </summary>
            [DataMember]
            public int TotalCount
            {
                // Set on its own and not derived from Result.Count, so the two values can differ.
                get;
                set;
            }

        }
    }
}
