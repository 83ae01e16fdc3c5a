/*
 * Request message that wraps a GetUserInfoCriteria as its Body, added to what RequestBase defines.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetUserInfoRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public GetUserInfoCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes
        private GetUserInfoCriteria _body;
        #endregion
    }
}
