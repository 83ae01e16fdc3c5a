/*
 * Response message that returns one boolean in Body.Result. The value is wrapped in the nested
 * SetDocumentStateBody contract beside whatever ResponseBase defines.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Base;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SetDocumentStateResponse : ResponseBase
    {
        #region Public Properties
        [DataMember]
        public SetDocumentStateBody Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes

        private SetDocumentStateBody _body;

        #endregion

        [DataContract]
        public class SetDocumentStateBody
        {
            #region Public Properties
            /// <summary>
            /// A bool, so a Body that is present but never set reads as false. A missing Body is
            /// null instead.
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
