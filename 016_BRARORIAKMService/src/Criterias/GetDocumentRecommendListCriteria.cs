/*
 * Carries the filter for a paged list of document recommendations across the service boundary. The
 * filter has an optional document id, an optional user id, an optional validity flag, a page index
 * and a page size. Each property marked as a data member travels in the serialized message through
 * its getter and setter onto the private fields below.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 获取文档推荐列表的查询条件
    /// </summary>
    [DataContract]public class GetDocumentRecommendListCriteria:CriteriaBase 
    {
        /// <summary>
        /// The three nullable fields stay null unless a caller sets them, so a consumer can tell a
        /// missing value apart from Guid.Empty or false.
        /// </summary>
        private Guid? _documentId;
        private Guid? _userId;
        private bool? _isValid;
        /// <summary>
        /// These are plain ints with no range check here, so if they are never set, both page index
        /// and page size arrive as 0.
        /// </summary>
        private int _pageIndex;
        private int _pageSize;

        /// <summary>
        /// 获取或设置文档的标识
        /// </summary>
        [DataMember]
        public Guid? DocumentID
        {
            get { return _documentId; }
            set { _documentId = value; }
        }

        /// <summary>
        /// 获取或设置推荐者或被推荐者的标识
        /// </summary>
        [DataMember]
        public Guid? UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// 获取或设置文档推荐是否有效，有效表示该文档推荐信息已经保存至数据库，否则表示还在草稿箱中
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
