/*
 * Response contract for removing a document recommendation, with a nested body that carries only a
 * bool Result. That bool defaults to false, so a body built without setting it reads the same as a
 * false result.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class RemoveDocumentRecommendInfoResponse : ResponseBase
    {
        #region 字段

        private RemoveDocumentRecommendInfoBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public RemoveDocumentRecommendInfoBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion

        #region

        [DataContract]
        public class RemoveDocumentRecommendInfoBody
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
