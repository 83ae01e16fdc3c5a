/*
 * A request contract deriving from RequestBase; its one added serialized member, Body, carries a
 * GetOrganizationPositionListCriteria.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOrganizationPositionListRequest : RequestBase
    {
        GetOrganizationPositionListCriteria _body;

        [DataMember]
        public GetOrganizationPositionListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
