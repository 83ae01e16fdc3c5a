/*
 * A request contract deriving from RequestBase; its one added serialized member, Body, carries a
 * GetOrganizationListCriteria.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOrganizationListRequest : RequestBase
    {
        GetOrganizationListCriteria _body;

        [DataMember]
        public GetOrganizationListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
