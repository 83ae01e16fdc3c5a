using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 组织或岗位节点类型
    /// </summary>
    [DataContract]
    public enum OrganizationPositionUserNodeType
    {
        /// <summary>
        /// 组织
        /// </summary>
        [EnumMember]
        Organization,

        /// <summary>
        /// 岗位
        /// </summary>
        [EnumMember]
        Position,

        /// <summary>
        /// 用户
        /// </summary>
        [EnumMember]
        User
    }
}
