/*
 * A response contract deriving from ResponseBase whose Body is a nested type holding an
 * ICollection of OrganizationInfo under Results.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Permission;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOrganizationListResponse : ResponseBase
    {
        GetOrganizationListBody _body;

        [DataMember]
        public GetOrganizationListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class GetOrganizationListBody
        {
            /// <summary>
            /// Declared as ICollection, so any collection type that implements it can be assigned;
            /// it starts as null until set.
            /// </summary>
            ICollection<OrganizationInfo> _results;

            [DataMember]
            public ICollection<OrganizationInfo> Results
            {
                get { return _results; }
                set { _results = value; }
            }
        }
    }
}
