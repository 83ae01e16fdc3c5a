/*
 * Response that wraps a collection of organization-position records in a Body, using the same
 * Body-and-Result envelope as the other responses shown here.
 */
#region

using System.Collections.Generic;
using System.ServiceModel;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.DataTransferObjects;

#endregion

namespace BRARORIA.KM.Service.Messages
{
    [System.Runtime.Serialization.DataContract]
    public class GetOrganizationPositionListResponse : ResponseBase
    {
        [System.Runtime.Serialization.DataMember]
        public GetOrganizationPositionListBody Body { get; set; }

        [System.Runtime.Serialization.DataContract]
        public class GetOrganizationPositionListBody
        {
            /// <summary>
            /// Typed as ICollection, so a receiver can count and enumerate the items but has no
            /// index access. Body and Result are null unless the sender sets them.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public ICollection<OrganizationPositionInfo> Result { get; set; }
        }
    }
}
