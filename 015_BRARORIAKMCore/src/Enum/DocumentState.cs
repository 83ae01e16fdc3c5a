using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 文档状态
    /// </summary>
    [DataContract]
    public enum DocumentState
    {
        /// <summary>
        /// 草稿
        /// </summary>
        [EnumMember]
        Draft,

        /// <summary>
        /// 待审核
        /// </summary>
        [EnumMember]
        Pending,

        /// <summary>
        /// 退回
        /// </summary>
        [EnumMember]
        Returned,

        /// <summary>
        /// 已删除
        /// </summary>
        [EnumMember]
        Deleted,

        /// <summary>
        /// 归档中
        /// </summary>
        [EnumMember]
        Archiving,

        /// <summary>
        /// 审批通过并已发布
        /// </summary>
        [EnumMember]
        Published
    }
}
