/*
 * A request contract deriving from RequestBase; its one added serialized member, Body, carries a
 * GetDocumentWorkflowDefinitionListCriteria.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentWorkflowDefinitionListRequest : RequestBase
    {
        GetDocumentWorkflowDefinitionListCriteria _body;

        [DataMember]
        public GetDocumentWorkflowDefinitionListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
