/*
 * Carries a user filter and paging values for a list query over approving-document work items. It
 * is a data contract whose three members are plain get/set properties over private fields.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetApprovingDocumentWorkItemListCriteria : CriteriaBase
    {
        #region Public Properties

        /// <summary>
        /// Nullable, so the request can be sent with no user at all instead of a placeholder Guid.
        /// </summary>
        [DataMember]
        public Guid? UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [DataMember]
        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; }
        }

        [DataMember]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        #endregion

        #region Attributes

        private Guid? _userId;
        private int _pageIndex;
        private int _pageSize;

        #endregion 
    }
}
