/*
 * A response contract whose Body, an auto-property, carries an OrganizationInfo from
 * BRARORIA.KM.Core.Permission.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Permission;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOrganizationInfoResponse : ResponseBase
    {
        [DataMember]
        public OrganizationInfo Body { get; set; }
    }
}
