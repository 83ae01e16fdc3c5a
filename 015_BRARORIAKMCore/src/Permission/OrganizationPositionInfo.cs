/*
 * Tree node holding either an organization or a position, told apart by Type, with children nested
 * in Childs. The data member names id, pId, isParent, name and type fix the serialized field names
 * that consumers read. Path has no DataMember attribute, so it is left out of serialization.
 * HasChild is set on its own, and nothing keeps it consistent with the contents of Childs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 组织,岗位信息
    /// </summary>
    [DataContract]
    public class OrganizationPositionInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public OrganizationPositionInfo()
        {
            // Starts Childs as an empty list. DataContractSerializer does not run this constructor
            // when it deserializes, so Childs depends on the incoming data.
            this.Childs = new List<OrganizationPositionInfo>();
        }

        /// <summary>
        /// 组织机构岗位ID
        /// </summary>
        [DataMember(Name = "id")]
        public Guid ID { get; set; }

        /// <summary>
        /// 父ID
        /// </summary>
        [DataMember(Name = "pId")]
        public Guid? ParentID { get; set; }

        /// <summary>
        /// 是否有子节点
        /// </summary>
        [DataMember(Name = "isParent")]
        public bool HasChild { get; set; }

        /// <summary>
        /// 机构,岗位名称
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// 机构,岗位描述
        /// </summary>
        [DataMember]
        public string Desc { get; set; }

        /// <summary>
        /// 节点类型
        /// </summary>
        [DataMember(Name = "type")]
        public OrganizationPositionNodeType Type { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        [DataMember]
        public ICollection<OrganizationPositionInfo> Childs { get; set; }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; set; }
    }
}
