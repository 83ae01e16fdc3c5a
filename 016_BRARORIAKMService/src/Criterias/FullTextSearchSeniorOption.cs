using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 全文检索高级查询条件类
    /// </summary>
    [DataContract]
    public class FullTextSearchSeniorOption
    {
        /// <summary>
        /// 标题
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        [DataMember]
        public string Lable { get; set; }

        /// <summary>
        /// 文件夹ID
        /// </summary>
        [DataMember]
        public Guid? FolderID { get; set; }

        /// <summary>
        /// 文档种类ID
        /// </summary>
        [DataMember]
        public Guid? CategraryID { get; set; }

        /// <summary>
        /// 发布单位
        /// </summary>
        [DataMember]
        public string Department { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [DataMember]
        public DateTime? PublishTimeFrom { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [DataMember]
        public DateTime? PublishTimeTo { get; set; }

        /// <summary>
        /// 发布人
        /// </summary>
        [DataMember]
        public string PublishBy { get; set; }
    }
}
