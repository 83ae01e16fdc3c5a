/*
 * Response message whose body carries a list of DocumentListInfo and a TotalCount. Result and
 * TotalCount are assigned independently, so the count need not equal Result.Count. Result stays
 * null unless the sender sets it, because nothing initializes it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetMyFavoritesDocumentListResponse : ResponseBase
    {
        private GetMyFavoritesDocumentListBody _body;

        [DataMember]
        public GetMyFavoritesDocumentListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class GetMyFavoritesDocumentListBody
        {
            private List<DocumentListInfo> _result;

            private int _totalCount;

            [DataMember]
            public List<DocumentListInfo> Result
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
