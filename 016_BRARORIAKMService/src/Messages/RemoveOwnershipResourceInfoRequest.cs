/*
 * Request to remove one ownership resource record, identified only by the ID in its nested body.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveOwnershipResourceInfoRequest : RequestBase
    {
        [DataContract]
        public class RemoveOwnershipResourceInfoBody
        {
            /// <summary>
            /// Guid.Empty is sent if the caller never sets this ID.
            /// </summary>
            [DataMember]
            public Guid ID { get; set; }
        }

        private RemoveOwnershipResourceInfoBody body;
        [DataMember]
        public RemoveOwnershipResourceInfoBody Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
