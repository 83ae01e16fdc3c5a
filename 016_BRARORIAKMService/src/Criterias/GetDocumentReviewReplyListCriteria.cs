/*
 * Carries the filter for a paged list of replies to one document review: the review id, an
 * optional validity flag and paging values, all exchanged as data members.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 获取文档评论的回复列表的查询条件
    /// </summary>
    [DataContract]public class GetDocumentReviewReplyListCriteria:CriteriaBase 
    {
           /// <summary>
           /// Unlike the nullable validity flag, the review id is a plain Guid, so an unset value
           /// is serialized as Guid.Empty rather than being absent.
           /// </summary>
           private Guid _documentReviewId;
        private bool? _isValid;
        /// <summary>
        /// No bounds are enforced on either paging value here, and both default to 0.
        /// </summary>
        private int _pageIndex;
        private int _pageSize;

        /// <summary>
        /// 获取或设置文档评论的标识
        /// </summary>
        [DataMember]
        public Guid ReviewID
        {
            get { return _documentReviewId; }
            set { _documentReviewId = value; }
        }

        /// <summary>
        /// 获取或设置文档评论是否有效，有效表示该文档评论可以正常显示，否则表示已被删除的状态
        /// </summary>
        [DataMember]
        public bool? IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
        /// <summary>
        /// 当前页的索引
        /// </summary>
        [DataMember]
        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; }
        }
        /// <summary>
        /// 每页的总记录数
        /// </summary>
        [DataMember]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
    }
}
