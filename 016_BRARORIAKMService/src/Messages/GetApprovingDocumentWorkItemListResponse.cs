/*
 * Response message whose body holds a list of WorkItemInstanceInfo in Result alongside a
 * TotalCount. Nothing in this type ties TotalCount to Result.Count, since the two are set
 * separately. A Result left unassigned stays null rather than becoming an empty list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Workflow;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetApprovingDocumentWorkItemListResponse: ResponseBase
    {
        private GetApprovingDocumentWorkItemListBody _body;
        [DataMember]
        public GetApprovingDocumentWorkItemListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class GetApprovingDocumentWorkItemListBody
        {
            private List<WorkItemInstanceInfo> _result;
            private int _totalCount;
            [DataMember]
            public List<WorkItemInstanceInfo> Result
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
