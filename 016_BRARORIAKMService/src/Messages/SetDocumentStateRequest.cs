/*
 * Request contract to set one DocumentState on many documents at once, with a nested body that
 * carries an array of IDs, the target state and SetByID. The publish-state request takes a single
 * ID, but this one takes a Guid array. Nothing here checks its length or whether it is null.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SetDocumentStateRequest : RequestBase
    {
        #region

        private SetDocumentStateBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public SetDocumentStateBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion

        #region 子类

        [DataContract]
        public class SetDocumentStateBody
        {
            private Guid[] _IDs;
            /// <summary>
            /// An enum field, so it reads as the enum's zero value when left unset.
            /// </summary>
            private DocumentState _State;
            private Guid _SetByID;

            [DataMember]
            public Guid[] IDs
            {
                get { return _IDs; }
                set { _IDs = value; }
            }

            [DataMember]
            public DocumentState State
            {
                get { return _State; }
                set { _State = value; }
            }

            [DataMember]
            public Guid SetByID
            {
                get { return _SetByID; }
                set { _SetByID = value; }
            }


        }

        #endregion
    }
}
