/*
 * Full-text search response whose Body holds the result items together with a separate total
 * count.
 */
using System.Collections.Generic;
using System.ServiceModel;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [System.Runtime.Serialization.DataContract]
    public class FullTextSearchResponse : ResponseBase
    {
        [System.Runtime.Serialization.DataMember]
        public FullTextSearchBody Body { get; set; }

        [System.Runtime.Serialization.DataContract]
        public class FullTextSearchBody
        {
            [System.Runtime.Serialization.DataMember]
            public IList<ResultInfo> Result { get; set; }

            /// <summary>
            /// TotalCount is set independently of Result, so it need not equal Result.Count; a body
            /// could hold 10 items while reporting a TotalCount of 250.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public int TotalCount { get; set; }
        }
    }
}
