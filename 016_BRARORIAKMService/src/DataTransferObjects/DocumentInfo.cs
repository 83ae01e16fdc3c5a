/*
 * Detailed document data contract built on DocumentListInfo. It adds the latest version
 * identifier, the previous and next page entries, a list of key/value extended properties and the
 * attachments. The two nested types define the shape of those list items, and the constructor
 * seeds both lists empty so code that creates the object can add to them at once.
 */
#region

using System;
using System.Collections.Generic;
using BRARORIA.KM.Core.Document;
using BRARORIA.KM.Service.DataTransferObjects;

#endregion

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [System.Runtime.Serialization.DataContract]
    public class DocumentInfo : DocumentListInfo
    {
        /// <summary>
        /// DataContractSerializer does not run constructors, so this seeding holds only for objects
        /// created in code. A deserialized instance takes its lists from the message and holds null
        /// if a list member was absent.
        /// </summary>
        public DocumentInfo()
        {
            this.ExtendProperties = new List<ExtendPropertyInfo>();
            this.Attachments = new List<AttachmentInfo>();
        }

        [System.Runtime.Serialization.DataMember]
        public Guid LatestVersionID { get; set; }

        /// <summary>
        /// PrePage and NextPage are not set by the constructor, so they stay null unless filled in.
        /// Each DocmentPageInfo carries an ID, a Title and a Num, and that type has no DataContract
        /// attribute of its own.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DocmentPageInfo PrePage { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DocmentPageInfo NextPage { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<ExtendPropertyInfo> ExtendProperties { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<AttachmentInfo> Attachments { get; set; }

        /// <summary>
        /// Describes one attached file: its storage path, download and view paths, whether online
        /// viewing is supported, its size as a decimal, its page count, and who created it and
        /// when. It stores both DocumentVersionID and DocumentID, so an attachment can be matched
        /// to either without a lookup.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class AttachmentInfo
        {
            /// <summary>
            /// 编号
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Guid ID { get; set; }

            /// <summary>
            /// 文档版本编号
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Guid DocumentVersionID { get; set; }

            /// <summary>
            /// 文档编号
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Guid DocumentID { get; set; }

            /// <summary>
            /// 名称
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string Name { get; set; }

            /// <summary>
            /// 路径
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string Path { get; set; }

            /// <summary>
            /// 下载路径
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string DownloadPath { get; set; }

            /// <summary>
            /// 查看路径
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string ViewPath { get; set; }

            /// <summary>
            /// 是否支持在线查看
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool IsSupportOnlineView { get; set; }

            /// <summary>
            /// 大小（单位：bit）
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public decimal Size { get; set; }

            /// <summary>
            /// 页数
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public int PageCount { get; set; }

            /// <summary>
            /// 创建人编号
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Guid CreateByID { get; set; }

            /// <summary>
            /// 创建人名称
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string CreateByName { get; set; }

            /// <summary>
            /// 创建时间
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public DateTime CreateTime { get; set; }
        }

        /// <summary>
        /// Only ID is a Guid; Key, Title, Value and Desc are all strings, so any typed value
        /// travels as text. Nothing in this type keeps Key unique within the ExtendProperties list.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class ExtendPropertyInfo
        {
            /// <summary>
            /// 编号
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Guid ID { get; set; }

            /// <summary>
            /// 键
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string Key { get; set; }

            /// <summary>
            /// 标题
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string Title { get; set; }

            /// <summary>
            /// 值
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string Value { get; set; }

            /// <summary>
            /// 描述
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string Desc { get; set; }
        }
    }
}
