/*
 * Response contract for removing an ownership resource, with a nested body that carries only a
 * bool Result. That bool defaults to false, so a body built without setting it reads the same as a
 * false result.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveOwnershipResourceInfoResponse : ResponseBase
    {
        #region 字段

        private RemoveOwnershipResourceInfoBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public RemoveOwnershipResourceInfoBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion

        #region

        [DataContract]
        public class RemoveOwnershipResourceInfoBody
        {
            private bool _Result;

            [DataMember]
            public bool Result
            {
                get { return _Result; }
                set { _Result = value; }
            }
        }

        #endregion
    }
}
