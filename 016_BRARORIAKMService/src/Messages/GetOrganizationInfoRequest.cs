/*
 * Request contract that wraps a GetOrganizationInfoCriteria as its Body on top of RequestBase. The
 * property only stores and returns the object, which stays null until assigned.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOrganizationInfoRequest : RequestBase
    {
        #region 字段

        private GetOrganizationInfoCriteria _Body;

        #endregion

        #region 属性

        [DataMember]
        public GetOrganizationInfoCriteria Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion
    }
}
