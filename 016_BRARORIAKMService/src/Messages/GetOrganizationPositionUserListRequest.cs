/*
 * Request message that wraps a GetOrganizationPositionUserListCriteria as its Body, sent as one
 * data member on top of what RequestBase defines.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetOrganizationPositionUserListRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public GetOrganizationPositionUserListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes
        private GetOrganizationPositionUserListCriteria _body;
        #endregion
    }
}
