/*
 * Response to a removal request whose Body reports the outcome as a single boolean.
 */
using System.ServiceModel;

namespace BRARORIA.KM.Service.Messages
{
    [System.Runtime.Serialization.DataContract]
    public class RemoveDocumentReviewReplyInfoResponse : ResponseBase
    {
        [System.Runtime.Serialization.DataMember]
        public RemoveDocumentReviewReplyInfoBody Body { get; set; }

        [System.Runtime.Serialization.DataContract]
        public class RemoveDocumentReviewReplyInfoBody
        {
            /// <summary>
            /// A plain bool defaults to false, so a body sent without Result assigned reads as
            /// false.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool Result { get; set; }
        }
    }
}
