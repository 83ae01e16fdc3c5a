/*
 * A request contract deriving from RequestBase; its one added serialized member, Body, carries a
 * whole DocumentInfo.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDodumentInfoRequest : RequestBase
    {
        DocumentInfo _body;

        [DataMember]
        public DocumentInfo Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
