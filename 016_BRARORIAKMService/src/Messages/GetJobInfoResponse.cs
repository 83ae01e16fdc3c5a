/*
 * Response message carrying one JobInfo from the permission namespace as its body.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Permission;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetJobInfoResponse : ResponseBase
    {
        [DataMember]
        public JobInfo Body { get; set; }
    }
}
