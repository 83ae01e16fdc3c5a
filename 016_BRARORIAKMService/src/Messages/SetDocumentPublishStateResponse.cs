/*
 * Response contract for setting publish state, with a nested body that holds a bool Result. The
 * nested class shares its name with the request's body class, so code that handles both has to
 * qualify each by its outer class.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SetDocumentPublishStateResponse : ResponseBase
    {
        #region 字段

        private SetDocumentPublishStateBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public SetDocumentPublishStateBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }


        #endregion

        #region 子类

        [DataContract]
        public class SetDocumentPublishStateBody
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
