/*
 * Request message carrying one FavoritesFolderInfo record as its Body, serialized as a single data
 * member on top of RequestBase.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveFavoritesFolderInfoRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public FavoritesFolderInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes
        private FavoritesFolderInfo _body;
        #endregion
    }
}
