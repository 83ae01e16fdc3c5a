/*
 * Request message for a document version list. Its body is the GetDocumentVersionListCriteria
 * itself rather than a nested body class, and the header comes from RequestBase.
 */
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.Messages;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentVersionListRequest:RequestBase
    {
        private GetDocumentVersionListCriteria _body;
        [DataMember]
        public GetDocumentVersionListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
