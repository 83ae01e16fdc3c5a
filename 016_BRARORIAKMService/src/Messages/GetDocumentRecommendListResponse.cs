/*
 * Response message whose body pairs a list of DocumentRecommendInfo with an integer TotalCount.
 * The two members are independent setters, so TotalCount may differ from Result.Count. An unset
 * Result remains null, because no constructor initializes it to an empty list.
 */
using System.Collections.Generic;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentRecommendListResponse:ResponseBase
    {
        private GetDocumentRecommendListBody _body;
        [DataMember]
        public GetDocumentRecommendListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class GetDocumentRecommendListBody
        {
            private List<DocumentRecommendInfo> _result;
            private int _totalCount;
            [DataMember]
            public List<DocumentRecommendInfo> Result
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
