/*
 * Request message to save a document favorite. The DocumentFavoritesInfo object is sent directly
 * as the body, under the RequestBase header.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentFavoritesInfoRequest:RequestBase
    {
        private DocumentFavoritesInfo _body;

        [DataMember]
        public DocumentFavoritesInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
