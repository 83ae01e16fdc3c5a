/*
 * Request envelope whose Body carries a GetStartedDocumenttWorkflowInstanceListCriteria as its
 * whole payload, serialized as a data contract.
 */
#region

using System.Runtime.Serialization;
using System.ServiceModel;
using BRARORIA.KM.Service.Criterias;

#endregion

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetStartedDocumenttWorkflowInstanceListRequest : RequestBase
    {
        [DataMember]
        public GetStartedDocumenttWorkflowInstanceListCriteria Body { get; set; }
    }
}
