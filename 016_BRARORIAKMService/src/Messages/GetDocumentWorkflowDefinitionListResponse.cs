/*
 * Response message whose Body wraps the list of workflow definition categories returned to the
 * caller.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Workflow;


namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentWorkflowDefinitionListResponse : ResponseBase
    {
        /// <summary>
        /// Nested body type holding the result list. Result is null unless the service fills it.
        /// </summary>
        [DataContract]
        public class GetDocumentWorkflowDefinitionListBody
        {
            [DataMember]
            public List<WorkflowDefinitionCategaryInfo> Result { get; set; }
        }

        private GetDocumentWorkflowDefinitionListBody body;
        [DataMember]
        public GetDocumentWorkflowDefinitionListBody Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
