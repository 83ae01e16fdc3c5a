/*
 * Response message that returns one boolean answer in Body.Result. The answer sits inside the
 * nested HasPermissionBody contract, alongside whatever ResponseBase defines.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Base;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class HasPermissionResponse : ResponseBase
    {
        #region Public Properties
        [DataMember]
        public HasPermissionBody Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes

        private HasPermissionBody _body;

        #endregion

        [DataContract]
        public class HasPermissionBody
        {
            #region Public Properties
            /// <summary>
            /// A bool, so a Body that is present but never set reads as false. A response with no
            /// Body has null there instead.
            /// </summary>
            [DataMember]
            public bool Result
            {
                get { return _result; }
                set { _result = value; }
            }
            #endregion

            #region Attributes
            private bool _result;
            #endregion
        }
    }
}
