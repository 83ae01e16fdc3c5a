using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 返回的结果对象
    /// </summary>
    [DataContract]
    public class ResultInfo
    {
        /// <summary>
        /// 文档ID
        /// </summary>
        /// <value>The ID.</value>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// 文档路径
        /// </summary>
        /// <value>The path.</value>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// 文档标题
        /// </summary>
        /// <value>The title.</value>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// 关键字
        /// </summary>
        /// <value>The key word.</value>
        [DataMember]
        public string KeyWord { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        /// <value>The summary.</value>
        [DataMember]
        public string Summary { get; set; }

        /// <summary>
        /// 部门
        /// </summary>
        /// <value>The department.</value>
        [DataMember]
        public string Department { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        /// <value>The publish time.</value>
        [DataMember]
        public string PublishTime { get; set; }

        /// <summary>
        /// 发布人
        /// </summary>
        [DataMember]
        public string PublishBy { get; set; }

        /// <summary>
        /// 加密值
        /// </summary>
        /// <value>The cryptography value.</value>
        [DataMember]
        public string CryptographyValue { get; set; }
    }
}
