/*
 * Response to submitting a document, reporting the outcome as a bool inside Body.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SubmitDocumentResponse : ResponseBase
    {
        [DataContract]
        public class SubmitDocumentBody
        {
            /// <summary>
            /// Unset, this reads as false, the same as a reported failure.
            /// </summary>
            [DataMember]
            public bool Result { get; set; }
        }

        private SubmitDocumentBody body;
        [DataMember]
        public SubmitDocumentBody Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
