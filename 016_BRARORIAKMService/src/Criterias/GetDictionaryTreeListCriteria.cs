/*
 * Carries the filters for a dictionary tree list query as a data contract. Every filter except
 * Name is a nullable value type, so a filter left unset can be told apart from false, Guid.Empty
 * or the enum's zero value.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetDictionaryTreeListCriteria:CriteriaBase
    {
        private Nullable<DictionaryTreeType> _type;
        /// <summary>
        /// Null leaves the parent filter unset, which is a different value from Guid.Empty.
        /// </summary>
        private Nullable<Guid> _parentID;
        private string _name;
        /// <summary>
        /// Has three states: true, false, or null when the caller made no choice.
        /// </summary>
        private Nullable<bool> _includeDescendants;
        private Nullable<bool> _isValid;

        [DataMember]
        public Nullable<DictionaryTreeType> Type
        {
            get { return _type; }
            set { _type = value; }
        }
        [DataMember]
        public Nullable<Guid> ParentID
        {
            get { return _parentID; }
            set { _parentID = value; }
        }
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        [DataMember]
        public Nullable<bool> IncludeDescendants
        { 
            get { return _includeDescendants; }
            set { _includeDescendants = value; } 
        }
        [DataMember]
        public Nullable<bool> IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
    }
}
