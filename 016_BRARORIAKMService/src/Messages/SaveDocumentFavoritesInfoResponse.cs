/*
 * A response contract deriving from ResponseBase whose Body is a nested type that returns one
 * Guid, Result.
 */
using System;
using System.Runtime.Serialization;

using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentFavoritesInfoResponse : ResponseBase
    {
        SaveDocumentFavoritesInfoBody _body;

        [DataMember]
        public SaveDocumentFavoritesInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class SaveDocumentFavoritesInfoBody
        {
            /// <summary>
            /// A non-nullable Guid, so a Body whose Result is never assigned carries Guid.Empty.
            /// </summary>
            Guid _result;

            [DataMember]
            public Guid Result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }
}
