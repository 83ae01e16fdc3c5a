/*
 * A serializable criteria contract that adds one Guid, ID, to what it inherits from CriteriaBase.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetCabinetInfoCriteria : CriteriaBase
    {
        Guid _id;

        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
