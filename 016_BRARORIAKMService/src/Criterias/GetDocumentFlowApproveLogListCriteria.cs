/*
 * A serializable criteria contract whose only added member is WorkflowInstanceID, a Guid that
 * stays Guid.Empty when left unset.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetDocumentFlowApproveLogListCriteria : CriteriaBase
    {
        Guid _workflowInstanceID;

        [DataMember]
        public Guid WorkflowInstanceID
        {
            get { return _workflowInstanceID; }
            set { _workflowInstanceID = value; }
        }
    }
}
