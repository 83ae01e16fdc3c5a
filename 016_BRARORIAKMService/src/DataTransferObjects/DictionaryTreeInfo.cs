/*
 * Describes one node of a data-dictionary tree for the wire. A node links to its parent in two
 * ways: by ParentID in a flat list, or by nesting items in Childs. Several members are given short
 * lowercase serialized names (id, key, name, pId, isParent). Any client that reads the payload
 * depends on those names, so renaming an attribute breaks it even if the C# property name stays
 * the same.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;
namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 数据字典树形节点信息
    /// </summary>
   [DataContract]
    public class DictionaryTreeInfo
    {
        /// <summary>
        /// 获取或设置主键
        /// </summary>
        [DataMember(Name = "id")]
        public Guid ID
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置数据字典树类型
        /// </summary>
        [DataMember]
        public DictionaryTreeType Type
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置Key
        /// </summary>
        [DataMember(Name = "key")]
        public string Key
        {
            // Serialized as "key". The dictionary entry is matched by this value, while Value
            // carries its display text.
            get;
            set;
        }
        /// <summary>
        /// 获取或设置Value
        /// </summary>
        [DataMember(Name = "name")]
        public string Value
        {
            // Serialized as "name", not "value". Clients read the display text from that field.
            get;
            set;
        }
        /// <summary>
        /// 获取或设置是否包含子项
        /// </summary>
        [DataMember(Name = "isParent")]
        public bool IncludeChild
        {
            // Serialized as "isParent". This is a plain flag set by whoever fills the object and
            // is not computed from Childs.
            get;
            set;
        }
        /// <summary>
        /// 获取或设置描述
        /// </summary>
       [DataMember]
        public string Desc
       {
           get;
           set;
       }
        /// <summary>
        /// 获取或设置添加人
        /// </summary>
       [DataMember]
        public Guid AddUser
       {
           get;
           set;
       }
        /// <summary>
        /// 获取或设置添加时间
        /// </summary>
       [DataMember]
        public DateTime AddTime
       {
           get;
           set;
       }
       /// <summary>
       /// 获取或设置父节点ID
       /// </summary>
       [DataMember(Name = "pId")]
        public Guid? ParentID
        {
            // Serialized as "pId". Nullable, so a node with no parent carries null rather than
            // some Guid.
            get;
            set;
        }
       /// <summary>
       /// 获取或设置数据字典树层级
       /// </summary>
       [DataMember]
        public string Hierarchy
        {
            // Kept as a free-form string, and nothing in this class checks or parses its format.
            get;
            set;
        }
       /// <summary>
       /// 获取或设置子项
       /// </summary>
       [DataMember]
        public ICollection<FolderInfo> Childs 
        {
            // Its elements are FolderInfo, not DictionaryTreeInfo, so nested items carry the
            // members of that type.
            get;
            set;
        }
    }
}
