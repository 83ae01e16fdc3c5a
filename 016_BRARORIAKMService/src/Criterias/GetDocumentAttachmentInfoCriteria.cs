/*
 * Data contract carrying one Guid ID for an attachment info lookup; if never set, the ID is
 * Guid.Empty.
 */
using System.Runtime.Serialization;
using System;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetDocumentAttachmentInfoCriteria:CriteriaBase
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
