/*
 * Request message carrying one DocumentReviewInfo record as its Body, serialized as a single data
 * member on top of what RequestBase defines.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentReviewInfoRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public DocumentReviewInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes
        private DocumentReviewInfo _body;
        #endregion
    }
}
