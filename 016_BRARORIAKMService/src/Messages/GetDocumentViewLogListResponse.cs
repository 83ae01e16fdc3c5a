/*
 * Response contract for a document view-log list, adding a single Body on top of ResponseBase. The
 * nested body pairs a list of DocumentViewLogInfo records with a TotalCount. Callers reach both
 * through Body, which stays null until a sender assigns it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentViewLogListResponse : ResponseBase
    {
        #region 字段

        private GetDocumentViewLogListBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public GetDocumentViewLogListBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }


        #endregion

        #region 子类

        [DataContract]
        public class GetDocumentViewLogListBody
        {
            private List<DocumentViewLogInfo> _Result;
            private int _TotalCount;

            [DataMember]
            public List<DocumentViewLogInfo> Result
            {
                get { return _Result; }
                set { _Result = value; }
            }

            /// <summary>
            /// Kept separate from Result and never computed from it, so it can differ from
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
