/*
 * Response message whose nested SaveDocumentViewLogInfoBody carries only a Guid ID. The ID is sent
 * as one Body data member alongside what ResponseBase defines.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Base;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveDocumentViewLogInfoResponse : ResponseBase
    {
        #region Public Properties
        [DataMember]
        public SaveDocumentViewLogInfoBody Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes

        private SaveDocumentViewLogInfoBody _body;

        #endregion

        [DataContract]
        public class SaveDocumentViewLogInfoBody
        {
            #region Public Properties
            /// <summary>
            /// Not nullable, so a body built without setting ID carries Guid.Empty rather than
            /// null.
            /// </summary>
            [DataMember]
            public Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }
            #endregion

            #region Attributes
            private Guid _id;
            #endregion
        }
    }
}
