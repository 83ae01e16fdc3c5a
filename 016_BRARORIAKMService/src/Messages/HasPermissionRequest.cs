/*
 * Request to check whether a user holds a named permission on a resource. The nested body holds
 * the user, resource and permission name, and the outer message exposes it as Body.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class HasPermissionRequest : RequestBase
    {
        [DataContract]
        public class HasPermissionBody
        {
            [DataMember]
            public System.Guid UserID { get; set; }
            [DataMember]
            public System.Guid ResourceID { get; set; }
            [DataMember]
            public string Permission { get; set; }

            /// <summary>
            /// Formats "UserID-ResourceID". For a user of all-ones and a resource of all-twos it
            /// gives those two GUIDs joined by a hyphen. Permission is left out, so two bodies that
            /// differ only in permission print the same.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}-{1}",
                   this.UserID,
                   this.ResourceID);
            }
        }

        private HasPermissionBody body;
        [DataMember]
        public HasPermissionBody Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
