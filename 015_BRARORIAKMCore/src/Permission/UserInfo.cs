/*
 * Holds a user's profile, department and job references, contact details, sex, validity flag,
 * positions and roles. IsRoleIn answers whether the user has a role with a given name. Department
 * and job are each kept as an ID and a name side by side, with nothing keeping the two in step.
 * Every property is a data member, and the class is also [Serializable].
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 用户信息
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserInfo
    {
        private Guid _ID;
        /// <summary>
        /// ID
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// DepartmentID and JobID default to Guid.Empty, so an unassigned department or job holds
        /// that value, not null.
        /// </summary>
        private Guid _DepartmentID;
        /// <summary>
        /// 部门ID
        /// </summary>
        [DataMember]
        public Guid DepartmentID
        {
            get { return _DepartmentID; }
            set { _DepartmentID = value; }
        }

        private string _DepartmentName;
        /// <summary>
        /// 部门名称
        /// </summary>
        [DataMember]
        public string DepartmentName
        {
            get { return _DepartmentName; }
            set { _DepartmentName = value; }
        }

        private Guid _JobID;
        /// <summary>
        /// 工作ID
        /// </summary>
        [DataMember]
        public Guid JobID
        {
            get { return _JobID; }
            set { _JobID = value; }
        }

        private string _JobName;
        /// <summary>
        /// 工作名称
        /// </summary>
        [DataMember]
        public string JobName
        {
            get { return _JobName; }
            set { _JobName = value; }
        }


        /// <summary>
        /// Code and Name are separate strings; nothing here requires either one to be set or
        /// unique.
        /// </summary>
        private string _Code;
        /// <summary>
        /// 用户编号
        /// </summary>
        [DataMember]
        public string Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        private string _Name;
        /// <summary>
        /// 用户名
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _EMail;
        /// <summary>
        /// 邮箱
        /// </summary>
        [DataMember]
        public string EMail
        {
            get { return _EMail; }
            set { _EMail = value; }
        }

        private string _Mobile;
        /// <summary>
        /// 移动电话
        /// </summary>
        [DataMember]
        public string Mobile
        {
            get { return _Mobile; }
            set { _Mobile = value; }
        }

        private string _Tel;
        /// <summary>
        /// 电话
        /// </summary>
        [DataMember]
        public string Tel
        {
            get { return _Tel; }
            set { _Tel = value; }
        }

        private bool _IsValid;
        /// <summary>
        /// 是否有效
        /// </summary>
        [DataMember]
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        /// <summary>
        /// SexType comes from Core.Enum; if it is never set, it holds the enum's zero value.
        /// </summary>
        private SexType _Sex;
        /// <summary>
        /// 性别
        /// </summary>
        [DataMember]
        public SexType Sex
        {
            get { return _Sex; }
            set { _Sex = value; }
        }

        /// <summary>
        /// Both lists start null and no constructor creates them, so callers must check for null
        /// before adding to them.
        /// </summary>
        private List<UserPositionInfo> _UserPositions;
        /// <summary>
        /// 职位
        /// </summary>
        [DataMember]
        public List<UserPositionInfo> UserPositions
        {
            get { return _UserPositions; }
            set { _UserPositions = value; }
        }

        /// <summary>
        /// IsRoleIn searches this list; when it is null, every lookup returns false.
        /// </summary>
        private List<RoleInfo> _Roles;
        /// <summary>
        /// 角色集合
        /// </summary>
        [DataMember]
        public List<RoleInfo> Roles
        {
            get { return _Roles; }
            set { _Roles = value; }
        }

        /// <summary>
        /// 指定的角色名称是否存在
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool IsRoleIn(string roleName)
        {
            // A null or empty name never matches, even when the list holds a role with an empty
            // name.
            if (string.IsNullOrEmpty(roleName))
                return false;
            // Without this check the Exists call below would throw for a user whose roles were
            // never set.
            if (Roles == null)
                return false;
            // Both names are lowered with the current culture before they are compared, so "Admin"
            // matches a role named "ADMIN". The search stops at the first match.
            return Roles.Exists(r => r.Name.ToLower().Equals(roleName.ToLower()));
        }


    }
}
