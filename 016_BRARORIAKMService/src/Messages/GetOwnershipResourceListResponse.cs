/*
 * Response message whose body carries only a list of OwnershipResourceInfo, with no total count,
 * unlike the list responses that pair Result with TotalCount. Result stays null unless the sender
 * assigns it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOwnershipResourceListResponse : ResponseBase
    {
        private GetOwnershipResourceListBody _body;
        [DataMember]
        public GetOwnershipResourceListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class GetOwnershipResourceListBody
        {
            private List<OwnershipResourceInfo> _result;
            [DataMember]
            public List<OwnershipResourceInfo> Result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }
}
