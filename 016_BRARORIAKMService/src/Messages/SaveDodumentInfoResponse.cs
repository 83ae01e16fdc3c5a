/*
 * Returns the outcome of saving one document as a Body holding two ids: the saved document's id
 * and the id of its latest version. The body type is nested in the response class as a data
 * contract of its own.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 保存单文档信息的一个响应消息协定
    /// </summary>
    [DataContract]public class SaveDodumentInfoResponse:ResponseBase 
    {
        private SaveDodumentInfoBody _resultBody;
        /// <summary>
        /// 保存单文档信息的响应消息协定中的消息体
        /// </summary>
        [DataMember]
        public SaveDodumentInfoBody Body
        {
            get { return _resultBody; }
            set { _resultBody = value; }
        }
         /// <summary>
        /// 保存单文档信息的响应消息协定中的消息体类
        /// </summary>
        [DataContract]
        public class SaveDodumentInfoBody
        {
            /// <summary>
            /// Both ids are plain Guids, so an id left unset reaches the client as Guid.Empty
            /// rather than being missing.
            /// </summary>
            private Guid _id;
            private Guid _versionid;
            /// <summary>
            /// 获取或设置保存成功后的单文档的id
            /// </summary>
            [DataMember]
            public Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }
            /// <summary>
            /// 获取或设置保存成功后的单文档最新版本的id
            /// </summary>
            [DataMember]
            public Guid LatestVersionID
            {
                get { return _versionid; }
                set { _versionid = value; }
            }
        }
    }
}
