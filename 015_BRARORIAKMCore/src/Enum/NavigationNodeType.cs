using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 导航节点类型
    /// </summary>
    [DataContract]
    public enum NavigationNodeType
    {
        /// <summary>
        /// 自定义条件类
        /// </summary>
        [EnumMember]
        CustomConditionCategary = 1,

        /// <summary>
        /// 自定义条件节点
        /// </summary>
        [EnumMember]
        CustomConditionNode = 2,

        /// <summary>
        /// 我起草的文档类别
        /// </summary>
        [EnumMember]
        MyDraftedDocumentCategary = 3,

        /// <summary>
        /// 我起草的文档节点
        /// </summary>
        [EnumMember]
        MyDraftedDocumentNode = 4,

        /// <summary>
        /// 我发起的审批类别
        /// </summary>
        [EnumMember]
        MyApprovalDocumentCategary = 5,

        /// <summary>
        /// 我发起的审批节点
        /// </summary>
        [EnumMember]
        MyApprovalDocumentNode = 6,

        /// <summary>
        /// 我收藏的类别
        /// </summary>
        [EnumMember]
        MyFavoritesCategary = 7,

        /// <summary>
        /// 我收藏的节点
        /// </summary>
        [EnumMember]
        MyFavoritesNode = 8,

        /// <summary>
        /// 辅助目录类别
        /// </summary>
        [EnumMember]
        AuxiliaryCategary = 9,

        /// <summary>
        /// 辅助目录节点
        /// </summary>
        [EnumMember]
        AuxiliaryCategaryNode = 10,

        /// <summary>
        /// 组织机构类别
        /// </summary>
        [EnumMember]
        OrganizationCategary = 11,

        /// <summary>
        /// 组织机构节点
        /// </summary>
        [EnumMember]
        OrganizationCategaryNode = 12,

        /// <summary>
        /// 管理模块类别
        /// </summary>
        [EnumMember]
        ManageModuleCategary = 13,

        /// <summary>
        /// 管理模块节点
        /// </summary>
        [EnumMember]
        ManageModuleCategaryNode = 14,

        /// <summary>
        /// 前台模块类别
        /// </summary>
        [EnumMember]
        FrontModuleCategary = 15,

        /// <summary>
        /// 我的自定义类别
        /// </summary>
        [EnumMember]
        CustomCategary = 17,

        /// <summary>
        /// 我的自定义节点
        /// </summary>
        [EnumMember]
        CustomCategaryNode = 18,

        /// <summary>
        /// 我的网络硬盘
        /// </summary>
        [EnumMember]
        MySkyDriveCategary = 19,

        /// <summary>
        /// 我的网络硬盘节点
        /// </summary>
        [EnumMember]
        MySkyDriveNode = 20
    }
}
