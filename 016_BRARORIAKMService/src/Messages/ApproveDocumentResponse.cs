/*
 * Response message for a document approval. ResponseBase supplies the header, and the nested body
 * carries a single string Result; this body type is separate from the request's same-named body.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class ApproveDocumentResponse : ResponseBase
    {
        private ApproveDocumentBody _body;
        [DataMember]
        public ApproveDocumentBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class ApproveDocumentBody
        {
            private string _result;

            [DataMember]
            public string Result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }
}
