/*
 * Response message whose Body pairs a list of FolderInfo results with a TotalCount. The nested
 * GetFolderListBody groups those two members under one data member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetFolderListResponse : ResponseBase
    {
        #region Public Properties
        [DataMember]
        public GetFolderListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes

        private GetFolderListBody _body;

        #endregion

        [DataContract]
        public class GetFolderListBody
        {
            #region Public Properties
            [DataMember]
            public List<FolderInfo> Result
            {
                get { return _result; }
                set { _result = value; }
            }

            /// <summary>
            /// TotalCount is a separate int and is not derived from Result.Count, so the two can
            /// differ. For example, Result could hold 10 entries while TotalCount reports 35.
            /// </summary>
            [DataMember]
            public int TotalCount
            {
                get { return _totalcount; }
                set { _totalcount = value; }
            }
            #endregion

            #region Attributes

            private List<FolderInfo> _result;
            private int _totalcount;

            #endregion
        }
    }
}
