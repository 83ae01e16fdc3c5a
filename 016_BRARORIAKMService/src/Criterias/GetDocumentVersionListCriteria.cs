/*
 * A serializable criteria contract carrying a DocumentID together with PageIndex and PageSize
 * paging values.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetDocumentVersionListCriteria : CriteriaBase
    {
        Guid _documentID;
        /// <summary>
        /// Both paging values are plain ints with no range check in this class; they default to 0
        /// when never assigned.
        /// </summary>
        int _pageIndex;
        int _pageSize;

        [DataMember]
        public Guid DocumentID
        {
            get { return _documentID; }
            set { _documentID = value; }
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
    }
}
