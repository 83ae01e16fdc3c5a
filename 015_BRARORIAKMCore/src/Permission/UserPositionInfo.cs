using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 用户岗位对应信息
    /// </summary>
    [DataContract]
    [Serializable]
    public class UserPositionInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [DataMember]
        public Guid UserID { get; set; }

        /// <summary>
        /// 是否默认岗位
        /// </summary>
        [DataMember]
        public bool IsDefault { get; set; }

        /// <summary>
        /// 用户所在的岗位岗位id
        /// </summary>
        [DataMember]
        public Guid PostID { get; set; }

        /// <summary>
        /// 用户所在的岗位名称
        /// </summary>
        [DataMember]
        public string PostName { get; set; }

        /// <summary>
        /// 用户所在的组织机构id
        /// </summary>
        [DataMember]
        public Guid DeptID { get; set; }

        /// <summary>
        /// 用户所在的组织机构名称
        /// </summary>
        [DataMember]
        public string DeptName { get; set; }

        /// <summary>
        /// 用户所在的组织机构全名
        /// </summary>
        [DataMember]
        public string DeptFullName { get; set; }

        /// <summary>
        /// 职位Id
        /// </summary>
        [DataMember]
        public Guid PositionID { get; set; }

        /// <summary>
        /// 职位名称
        /// </summary>
        [DataMember]
        public string PositionName { get; set; }
    }
}
