/*
 * Response message whose Body is a single entry of the nested DocumentInfo.AttachmentInfo type,
 * serialized as one data member beside what ResponseBase defines.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentAttachmentInfoResponse : ResponseBase
    {
        #region Public Properties
        [DataMember]
        public DocumentInfo.AttachmentInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes

        private DocumentInfo.AttachmentInfo _body;

        #endregion
    }
}
