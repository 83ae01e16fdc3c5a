/*
 * Declares RequestBase, an abstract data-contract root that gives derived requests a RequestHeader
 * property, and the permission list request, whose Body is a GetPermissionListCriteria.
 */
using BRARORIA.KM.Service.Criterias;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public abstract class RequestBase
    {
        private RequestHeader _header;
        [DataMember]
        public RequestHeader Header { get { return _header; } set { _header = value; } }
        protected RequestBase() { }
    }
    [DataContract]
    public class GetPermissionListRequest : RequestBase
    {
        private GetPermissionListCriteria _body;
        [DataMember]
        public GetPermissionListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
