/*
 * A response contract deriving from ResponseBase whose Body is a nested GetDocumentReviewListBody
 * holding a List of DocumentReviewInfo and an int TotalCount.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentReviewListResponse : ResponseBase
    {
        GetDocumentReviewListBody _body;

        [DataMember]
        public GetDocumentReviewListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Because this type is nested, outside code refers to it as
        /// GetDocumentReviewListResponse.GetDocumentReviewListBody.
        /// </summary>
        [DataContract]
        public class GetDocumentReviewListBody
        {
            List<DocumentReviewInfo> _result;
            /// <summary>
            /// Set separately from Result; no code here keeps it equal to Result.Count.
            /// </summary>
            int _totalCount;

            [DataMember]
            public List<DocumentReviewInfo> Result
            {
                get { return _result; }
                set { _result = value; }
            }

            [DataMember]
            public int TotalCount
            {
                get { return _totalCount; }
                set { _totalCount = value; }
            }
        }
    }
}
