/*
 * A request contract deriving from RequestBase whose Body is a nested type carrying three Guids:
 * ID, DocumentID and DeleteByID. None of the three is nullable, so any one left unset is sent as
 * Guid.Empty instead of being absent.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveDocumentReviewReplyInfoRequest : RequestBase
    {
        RemoveDocumentReviewReplyInfoBody _body;

        [DataMember]
        public RemoveDocumentReviewReplyInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Because this type is nested, outside code refers to it as
        /// RemoveDocumentReviewReplyInfoRequest.RemoveDocumentReviewReplyInfoBody.
        /// </summary>
        [DataContract]
        public class RemoveDocumentReviewReplyInfoBody
        {
            Guid _id;
            Guid _documentID;
            Guid _deleteByID;

            [DataMember]
            public Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }

            [DataMember]
            public Guid DocumentID
            {
                get { return _documentID; }
                set { _documentID = value; }
            }

            [DataMember]
            public Guid DeleteByID
            {
                get { return _deleteByID; }
                set { _deleteByID = value; }
            }
        }
    }
}
