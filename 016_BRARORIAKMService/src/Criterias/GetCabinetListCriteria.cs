/*
 * A serializable criteria contract for a cabinet list request, carrying a Name string and a
 * nullable IsValid flag.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetCabinetListCriteria : CriteriaBase
    {
        string _name;
        /// <summary>
        /// Nullable, so a caller can leave the flag unset (null) as a state separate from false.
        /// </summary>
        bool? _isValid;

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
    }
}
