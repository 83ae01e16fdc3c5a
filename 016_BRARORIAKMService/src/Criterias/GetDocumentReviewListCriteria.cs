/*
 * Carries the filter and paging values for a document-review list query as a data contract. Only
 * the public properties marked DataMember are serialized. Each one stores and returns its private
 * field without checks, so values pass through unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetDocumentReviewListCriteria : CriteriaBase
    {
        #region

        private Guid _DocumentID;
        /// <summary>
        /// Nullable and null by default, so a request can carry no value here instead of true or
        /// false.
        /// </summary>
        private bool? _IsValid = null;
        private int _PageIndex;
        private int _PageSize;

        #endregion

        #region 属性

        [DataMember]
        public Guid DocumentID
        {
            get { return _DocumentID; }
            set { _DocumentID = value; }
        }

        [DataMember]
        public bool? IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        [DataMember]
        public int PageIndex
        {
            get { return _PageIndex; }
            set { _PageIndex = value; }
        }

        [DataMember]
        public int PageSize
        {
            get { return _PageSize; }
            set { _PageSize = value; }
        }

        #endregion
    }
}
