/*
 * A request contract deriving from RequestBase; its one added serialized member, Body, carries a
 * FullTextSearchCriteria.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class FullTextSearchRequest : RequestBase
    {
        FullTextSearchCriteria _body;

        [DataMember]
        public FullTextSearchCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
    }
}
