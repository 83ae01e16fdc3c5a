/*
 * A response contract deriving from ResponseBase whose Body is a nested type that returns one Guid
 * under the name ID.
 */
using System;
using System.Runtime.Serialization;

using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentRecommendInfoResponse : ResponseBase
    {
        SaveDocumentRecommendInfoBody _body;

        [DataMember]
        public SaveDocumentRecommendInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class SaveDocumentRecommendInfoBody
        {
            /// <summary>
            /// Stays Guid.Empty if it is never assigned before the response is serialized.
            /// </summary>
            Guid _id;

            [DataMember]
            public Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }
        }
    }
}
