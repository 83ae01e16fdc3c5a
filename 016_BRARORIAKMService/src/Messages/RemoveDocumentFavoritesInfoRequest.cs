/*
 * Request to remove document favorites, identified by an array of IDs wrapped in a nested body.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveDocumentFavoritesInfoRequest : RequestBase
    {
        [DataContract]
        public class RemoveDocumentFavoritesInfoBody
        {
            /// <summary>
            /// Several favorites can go in one request.
            /// </summary>
            [DataMember]
            public Guid[] IDs { get; set; }
        }
        [DataMember]
        public RemoveDocumentFavoritesInfoBody Body { get; set; }
    }
}
