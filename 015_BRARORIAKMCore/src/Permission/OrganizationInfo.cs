/*
 * Tree node for an organization. It adds child organizations and responsible users to the list
 * fields it inherits, so a whole subtree can be sent as one data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 组织信息输出类
    /// </summary>
    [DataContract]
    public class OrganizationInfo : OrganizationListInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public OrganizationInfo()
        {
            // Childs starts as an empty list so children can be added without a null check.
            // Responsibles has no initial value and stays null until it is assigned.
            this.Childs = new List<OrganizationInfo>();
        }

        /// <summary>
        /// 子节点
        /// </summary>
        [DataMember]
        public ICollection<OrganizationInfo> Childs { get; set; }

        /// <summary>
        /// 组织机构负责人列表
        /// </summary>
        [DataMember]
        public ICollection<UserInfo> Responsibles { get; set; }
    }
}
