/*
 * Request message whose Body carries GetDocumentReviewListCriteria, the same criteria type as the
 * review list, to select review replies.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentReviewReplyListRequest : RequestBase
    {
        /// <summary>
        /// Stays null until the caller sets Body.
        /// </summary>
        private GetDocumentReviewListCriteria body;

        [DataMember]
        public GetDocumentReviewListCriteria Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
