/*
 * Request message to save a document version. The DocumentVersionInfo object travels directly as
 * the body, under the RequestBase header.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentVersionInfoRequest:RequestBase
    {
        private DocumentVersionInfo _body;

        [DataMember]
        public DocumentVersionInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
