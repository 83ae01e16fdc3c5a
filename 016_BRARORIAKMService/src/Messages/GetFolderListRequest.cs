/*
 * Request message that wraps GetFolderListCriteria in Body, so folder list filters travel as a
 * single serialized member.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetFolderListRequest : RequestBase
    {
        private GetFolderListCriteria body;

        [DataMember]
        public GetFolderListCriteria Body
        {
            get { return body; }
            set { body = value; }
        }
    }
}
