/*
 * Response whose Body returns a single Guid as the result of starting a workflow.
 */
using System;
using System.ServiceModel;

namespace BRARORIA.KM.Service.Messages
{
    [System.Runtime.Serialization.DataContract]
    public class StartDocumentWorkflowResponse : ResponseBase
    {
        [System.Runtime.Serialization.DataMember]
        public StartDocumentWorkflowBody Body { get; set; }

        [System.Runtime.Serialization.DataContract]
        public class StartDocumentWorkflowBody
        {
            /// <summary>
            /// Result is a non-nullable Guid, so the body always carries some value here, even when
            /// none was assigned.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Guid Result { get; set; }
        }
    }
}
