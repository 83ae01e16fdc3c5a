/*
 * Response message whose body returns DocumentVersionInfo entries in Result together with a
 * TotalCount. No code links TotalCount to the number of entries actually in Result. An unassigned
 * Result is sent as null, not as an empty list, so readers need a null check.
 */
using System.Collections.Generic;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentVersionListResponse:ResponseBase
    {
        private GetDocumentVersionListBody _body;
        [DataMember]
        public GetDocumentVersionListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class GetDocumentVersionListBody
        {
            private List<DocumentVersionInfo> _result;
            private int _totalCount;
            [DataMember]
            public List<DocumentVersionInfo> Result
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
