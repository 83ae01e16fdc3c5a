/*
 * Carries the options of a folder-list query as a data contract. Every member is nullable or a
 * reference and starts as null, so a caller sets only the options it needs and the rest travel as
 * null. The properties store and return values without checks.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetFolderListCriteria : CriteriaBase
    {
        #region

        private Guid? _ParentID = null;
        private string _Name = null;
        private bool? _IncludeDescendants = null;
        private bool? _IsValid = null;

        #endregion

        #region 属性

        [DataMember]
        public Guid? ParentID
        {
            get { return _ParentID; }
            set { _ParentID = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        [DataMember]
        public bool? IncludeDescendants
        {
            get { return _IncludeDescendants; }
            set { _IncludeDescendants = value; }
        }

        [DataMember]
        public bool? IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        #endregion
    }
}
