/*
 * Response to removing a document favorite, with the outcome as a bool inside Body.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveDocumentFavoritesInfoResponse : ResponseBase
    {
        [DataContract]
        public class RemoveDocumentFavoritesInfoBody
        {
            /// <summary>
            /// Defaults to false, so a body that was created but never assigned reads as a failed
            /// removal.
            /// </summary>
            [DataMember]
            public bool Result { get; set; }
        }

        private RemoveDocumentFavoritesInfoBody body;
        [DataMember]
        public RemoveDocumentFavoritesInfoBody Body
        {
            get { return body; }
            set { body = value; }
        }
    }


}
