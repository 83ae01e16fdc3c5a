/*
 * Request message to remove a favorites folder, identified by the single Guid in its nested body.
 * An unset ID arrives as Guid.Empty rather than null, so a missing ID and an empty one look the
 * same.
 */
using BRARORIA.KM.Service.Criterias;
using System.Runtime.Serialization;
using System;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveFavoritesFolderInfoRequest:RequestBase
    {
        private RemoveFavoritesFolderInfoBody _body;

        [DataMember]
        public RemoveFavoritesFolderInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class RemoveFavoritesFolderInfoBody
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
