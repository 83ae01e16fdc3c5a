/*
 * Carries the options of a navigation-tree request as a serialized data contract. UserID is the
 * one non-nullable member, so it always travels with a value. The parent identifier, the parent
 * type and the two include flags start as null and stay null unless set.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetNavigationTreeCriteria : CriteriaBase
    {
        #region

        private Guid _UserID;
        private Guid? _ParentID = null;
        /// <summary>
        /// A short rather than an enum, so nothing in this contract limits which numbers a caller
        /// may send.
        /// </summary>
        private short? _ParentType = null;
        private bool? _IncludeDescendants = null;
        private bool? _IncludeInvalid = null;

        #endregion

        #region 属性

        [DataMember]
        public Guid UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }
        [DataMember]
        public Guid? ParentID
        {
            get { return _ParentID; }
            set { _ParentID = value; }
        }

        [DataMember]
        public short? ParentType
        {
            get { return _ParentType; }
            set { _ParentType = value; }
        }

        [DataMember]
        public bool? IncludeDescendants
        {
            get { return _IncludeDescendants; }
            set { _IncludeDescendants = value; }
        }

        [DataMember]
        public bool? IncludeInvalid
        {
            get { return _IncludeInvalid; }
            set { _IncludeInvalid = value; }
        }

        #endregion
    }
}
