/*
 * Request contract that wraps a SubmitInfo as its Body on top of RequestBase. The property only
 * stores and returns the object, which stays null until assigned.
 */
using BRARORIA.KM.Service.DataTransferObjects;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SubmitDocumentRequest : RequestBase
    {
        #region 字段

        private SubmitInfo _Body;

        #endregion

        #region 属性

        [DataMember]
        public SubmitInfo Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion
    }
}
