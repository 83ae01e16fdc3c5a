using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 请求消息头
    /// </summary>
    [DataContract]
    public class RequestHeader
    {
        /// <summary>
        /// 客户端标识
        /// </summary>
        [DataMember]
        public string ClientTag;
        /// <summary>
        /// 访问令牌
        /// </summary>
        [DataMember]
        public string AccessToken;
        /// <summary>
        /// 版本信息
        /// </summary>
        [DataMember]
        public string Version;
        /// <summary>
        /// 请求标识
        /// </summary>
        [DataMember]
        public string RequestId;
        /// <summary>
        /// 操作名称
        /// </summary>
        [DataMember]
        public string Action;
    }
}
