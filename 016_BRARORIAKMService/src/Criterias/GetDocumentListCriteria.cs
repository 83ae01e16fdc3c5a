/*
 * Holds the filters and paging values a caller sends for a document list query. Every member is a
 * data-contract property that reads and writes one private field, with no checks or derived
 * values. CategaryID, CategaryType and IsValid are nullable and can be left unset. UserID,
 * SearchType and the two paging integers are value types and so are always serialized with some
 * value.
 */
using System;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// [Serializable] lets field-based runtime serializers carry the private fields below as well,
    /// separately from the DataMember attributes that drive the data-contract serializer.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GetDocumentListCriteria : CriteriaBase
    {
        #region Public Properties
        [DataMember]
        public Guid UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [DataMember]
        public Guid? CategaryID
        {
            get { return _categaryId; }
            set { _categaryId = value; }
        }

        [DataMember]
        public NavigationNodeType? CategaryType
        {
            get { return _categaryType; }
            set { _categaryType = value; }
        }

        [DataMember]
        public DocumentSearchType SearchType
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        [DataMember]
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        [DataMember]
        public string Lable
        {
            get { return _lable; }
            set { _lable = value; }
        }

        [DataMember]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public bool? IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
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
        /// <summary>
        /// The Guid.Empty initializer equals the Guid default. Because UserID is not nullable, it
        /// is still sent when the caller never sets it.
        /// </summary>
        private Guid _userId = Guid.Empty;
        private Guid? _categaryId;
        private NavigationNodeType? _categaryType;
        /// <summary>
        /// Not nullable, so an unset SearchType serializes as the enum's zero value.
        /// </summary>
        private DocumentSearchType _searchType;
        private string _version;
        private string _lable;
        private string _title;
        private string _name;
        private bool? _isValid;
        /// <summary>
        /// PageIndex and PageSize both stay 0 when the caller does not set them.
        /// </summary>
        private int _pageIndex;
        private int _pageSize;
        #endregion
    }
}
