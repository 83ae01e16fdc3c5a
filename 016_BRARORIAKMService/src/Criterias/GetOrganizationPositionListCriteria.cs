/*
 * Carries optional filters for a list query over organization positions: a parent ID, a name and a
 * descendants flag. Each member is nullable or a reference type, so any of them can be left out.
 * Unlike the other list criteria shown here, it has no paging members.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetOrganizationPositionListCriteria : CriteriaBase
    {
        #region Public Properties
        [DataMember]
        public Guid? ParentID
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public bool? IncludeDescendants
        {
            get { return _includeDescendants; }
            set { _includeDescendants = value; }
        }
        #endregion

        #region Attributes
        private Guid? _parentId;
        private string _name;
        private bool? _includeDescendants;
        #endregion
    }
}
