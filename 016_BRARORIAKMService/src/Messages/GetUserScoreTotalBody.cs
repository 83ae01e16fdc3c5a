/*
 * Standalone body type that pairs a list of UserScoreTotalInfo records with a separate TotalCount.
 * Neither property checks or derives its value, so TotalCount may differ from the list length.
 */
using System.Collections.Generic;
using BRARORIA.KM.Service.DataTransferObjects;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetUserScoreTotalBody
    {
        private List<UserScoreTotalInfo> _Result;
        private int _TotalCount;

        [DataMember]
        public List<UserScoreTotalInfo> Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        [DataMember]
        public int TotalCount
        {
            get { return _TotalCount; }
            set { _TotalCount = value; }
        }
    }
}
