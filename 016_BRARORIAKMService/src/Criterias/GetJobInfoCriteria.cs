/*
 * Declares CriteriaBase, an empty abstract data-contract root for criteria types, and a criteria
 * type derived from it that carries one Guid ID.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [Serializable]
    [DataContract]
    public abstract class CriteriaBase
    {
        protected CriteriaBase()
        { }
    }

    [DataContract]
    public class GetJobInfoCriteria : CriteriaBase
    {
        private Guid _id;
        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
