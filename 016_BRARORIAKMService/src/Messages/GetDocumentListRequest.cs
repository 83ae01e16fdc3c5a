/*
 * Request message that carries a document-list query as its data-contract body.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentListRequest : RequestBase
    {
        [DataMember]
        public GetDocumentListCriteria Body { get; set; }
    }
}
