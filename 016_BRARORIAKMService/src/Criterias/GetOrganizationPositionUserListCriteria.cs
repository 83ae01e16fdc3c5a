/*
 * A serializable criteria contract with three optional values: a nullable ParentID, a UserInfo
 * string and a nullable IncludeDescendants flag.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetOrganizationPositionUserListCriteria : CriteriaBase
    {
        /// <summary>
        /// A nullable Guid, so a missing parent is carried as null rather than as Guid.Empty.
        /// </summary>
        Guid? _parentID;
        string _userInfo;
        /// <summary>
        /// Nullable, so "not specified" (null) stays apart from an explicit true or false.
        /// </summary>
        bool? _includeDescendants;

        [DataMember]
        public Guid? ParentID
        {
            get { return _parentID; }
            set { _parentID = value; }
        }

        [DataMember]
        public string UserInfo
        {
            get { return _userInfo; }
            set { _userInfo = value; }
        }

        [DataMember]
        public bool? IncludeDescendants
        {
            get { return _includeDescendants; }
            set { _includeDescendants = value; }
        }
    }
}
