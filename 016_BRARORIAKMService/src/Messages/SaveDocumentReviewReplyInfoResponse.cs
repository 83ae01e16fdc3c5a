/*
 * Response to saving a review reply. Its body returns the reply's ID to the caller.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{       
    [DataContract]
    public class SaveDocumentReviewReplyInfoResponse : ResponseBase
    {
        [DataContract]
        public class SaveDocumentReviewReplyInfoBody
        {
            /// <summary>
            /// A value type, so a body the service never fills returns Guid.Empty rather than null.
            /// </summary>
            [DataMember]
            public Guid ID { get; set; }
        }

        private SaveDocumentReviewReplyInfoBody body;
        [DataMember]
        public SaveDocumentReviewReplyInfoBody Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
