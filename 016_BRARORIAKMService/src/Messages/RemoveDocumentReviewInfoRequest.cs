/*
 * Request contract for removing a document review. The nested body carries three Guids: ID,
 * DeleteByID and DocumentID. None of them is nullable, so each is serialized with a value even
 * when the caller never sets it.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveDocumentReviewInfoRequest : RequestBase
    {
        #region 字段

        private RemoveDocumentReviewInfoRequestBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public RemoveDocumentReviewInfoRequestBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion

        #region 子类

        [DataContract]
        public class RemoveDocumentReviewInfoRequestBody
        {
            private Guid _ID;
            /// <summary>
            /// Non-nullable like the other two Guids in this body, so the contract itself cannot
            /// mark this value as missing.
            /// </summary>
            private Guid _DeleteByID;
            private Guid _DocumentID;

            #region

            [DataMember]
            public Guid ID
            {
                get { return _ID; }
                set { _ID = value; }
            }

            [DataMember]
            public Guid DeleteByID
            {
                get { return _DeleteByID; }
                set { _DeleteByID = value; }
            }

            [DataMember]
            public Guid DocumentID
            {
                get { return _DocumentID; }
                set { _DocumentID = value; }
            }

            #endregion
        }

        #endregion
    }
}
