using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 组织列表信息输出类
    /// </summary>
    [DataContract]
    public class OrganizationListInfo
    {
        /// <summary>
        /// 组织机构Guid
        /// </summary>
        [DataMember(Name = "id")]
        public Guid ID { get; set; }

        /// <summary>
        /// 父Guid
        /// </summary>
        [DataMember(Name = "pId")]
        public Guid? ParentID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
  
        /// <summary>
        /// 是否有子节点
        /// </summary>
        [DataMember(Name = "isParent")]
        public bool HasChild { get; set; }

        /// <summary>
        /// 完整名称
        /// </summary>
        [DataMember]
        public string FullName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [DataMember]
        public string Desc { get; set; }
    }
}
