/*
 * Request contract to set the publish state of one document, whose nested body carries a single
 * ID, the IsPublished flag and SetByID. This nested SetDocumentPublishStateBody is a different
 * type from the response's nested class of the same name. Code that uses both must refer to each
 * through its outer class.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SetDocumentPublishStateRequest : RequestBase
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
            private Guid _ID;
            /// <summary>
            /// A plain bool that defaults to false, so a body sent without setting it carries
            /// false.
            /// </summary>
            private bool _IsPublished;
            private Guid _SetByID;

            [DataMember]
            public Guid ID
            {
                get { return _ID; }
                set { _ID = value; }
            }

            [DataMember]
            public bool IsPublished
            {
                get { return _IsPublished; }
                set { _IsPublished = value; }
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
