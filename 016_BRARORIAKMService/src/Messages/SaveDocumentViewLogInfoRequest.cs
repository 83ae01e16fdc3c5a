/*
 * Request message carrying one DocumentViewLogInfo record as its Body, serialized as a single data
 * member beside RequestBase's members.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentViewLogInfoRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public DocumentViewLogInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes
        private DocumentViewLogInfo _body;
        #endregion
    }
}
