/*
 * A response contract deriving from ResponseBase whose Body is a nested GetCabinetListBody holding
 * a List of CabinetInfo and an int TotalCount.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetCabinetListResponse : ResponseBase
    {
        GetCabinetListBody _body;

        [DataMember]
        public GetCabinetListBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Because this type is nested, code outside the class refers to it as
        /// GetCabinetListResponse.GetCabinetListBody.
        /// </summary>
        [DataContract]
        public class GetCabinetListBody
        {
            List<CabinetInfo> _result;
            /// <summary>
            /// Set separately from Result, so it need not equal Result.Count; nothing here ties the
            /// two together.
            /// </summary>
            int _totalCount;

            [DataMember]
            public List<CabinetInfo> Result
            {
                get { return _result; }
                set { _result = value; }
            }

            [DataMember]
            public int TotalCount
            {
                get { return _totalCount; }
                set { _totalCount = value; }
            }
        }
    }
}
