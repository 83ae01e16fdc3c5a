/*
 * Response contract for a list of approved document work items, adding a single Body on top of
 * ResponseBase. The nested body holds a list of WorkItemInstanceInfo objects and a separate
 * TotalCount. Callers read both through Body, which stays null until it is set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Workflow;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetApprovedDocumentWorkItemListResponse : ResponseBase
    {
        #region 字段

        private GetApprovedDocumentWorkItemListBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public GetApprovedDocumentWorkItemListBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }


        #endregion

        #region 子类

        [DataContract]
        public class GetApprovedDocumentWorkItemListBody
        {
            private List<WorkItemInstanceInfo> _Result;
            private int _TotalCount;

            [DataMember]
            public List<WorkItemInstanceInfo> Result
            {
                get { return _Result; }
                set { _Result = value; }
            }

            /// <summary>
            /// Stored apart from Result and never derived from it, so it may differ from
            /// Result.Count.
            /// </summary>
            [DataMember]
            public int TotalCount
            {
                get { return _TotalCount; }
                set { _TotalCount = value; }
            }
        }
        #endregion
    }
}
