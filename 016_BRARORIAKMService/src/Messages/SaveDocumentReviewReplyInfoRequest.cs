/*
 * Request that saves a review reply; the static using lets the nested ReviewReplyInfo type be
 * named unqualified.
 */
using System.Runtime.Serialization;

using static BRARORIA.KM.Service.DataTransferObjects.DocumentReviewInfo;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentReviewReplyInfoRequest : RequestBase
    {
        [DataMember]
        public ReviewReplyInfo Body { get; set; }
    }
}
