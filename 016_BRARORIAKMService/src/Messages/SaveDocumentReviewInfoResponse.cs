/*
 * Response message for saving a document review that returns one Guid ID in a nested body. The ID
 * is Guid.Empty when the sender leaves it unset, because Guid can't be null.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentReviewInfoResponse : ResponseBase
    {
        private SaveDocumentReviewInfoBody _body;

        [DataMember]
        public SaveDocumentReviewInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class SaveDocumentReviewInfoBody
        {
           private Guid _id;
           
            [DataMember]
            public Guid ID 
            {
                get { return _id; }
                set { _id = value; }
            }
        }
    }
}
