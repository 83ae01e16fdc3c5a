/*
 * A response contract deriving from ResponseBase whose Body is a nested type holding a single
 * bool, Result.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveDocumentReviewInfoResponse : ResponseBase
    {
        RemoveDocumentReviewInfoBody _body;

        [DataMember]
        public RemoveDocumentReviewInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class RemoveDocumentReviewInfoBody
        {
            /// <summary>
            /// A plain bool, so a Body built without setting it reports false.
            /// </summary>
            bool _result;

            [DataMember]
            public bool Result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }
}
