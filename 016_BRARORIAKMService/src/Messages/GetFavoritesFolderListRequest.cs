/*
 * Request message that wraps a GetFavoritesFolderListCriteria as its Body, sent as one data member
 * on top of what RequestBase defines.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetFavoritesFolderListRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public GetFavoritesFolderListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes

        private GetFavoritesFolderListCriteria _body;

        #endregion
    }
}
