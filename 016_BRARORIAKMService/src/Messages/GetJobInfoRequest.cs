/*
 * Request contract that wraps a GetJobInfoCriteria as its Body on top of RequestBase. The property
 * only stores and returns the object, which stays null until assigned.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetJobInfoRequest : RequestBase
    {
        #region 字段

        private GetJobInfoCriteria _Body;

        #endregion

        #region 属性

        [DataMember]
        public GetJobInfoCriteria Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion
    }
}
