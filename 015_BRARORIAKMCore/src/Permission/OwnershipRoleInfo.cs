/*
 * Links one owner to one role by ID and carries each side's name and description alongside. All
 * seven properties are data members, so every one of them goes through a data contract serializer
 * such as the JSON methods in Serializer or Utility. The class is not marked [Serializable].
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 所有者资源关系信息
    /// </summary>
    [DataContract]
    public class OwnershipRoleInfo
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
        /// Guid fields default to Guid.Empty, so an unset owner or role ID holds that value, not
        /// null.
        /// </summary>
        private Guid _OwnershipID;
        /// <summary>
        /// 所有者ID
        /// </summary>
        [DataMember]
        public Guid OwnershipID
        {
            get { return _OwnershipID; }
            set { _OwnershipID = value; }
        }

        private string _OwnershipName;
        /// <summary>
        /// 所有者名称
        /// </summary>
        [DataMember]
        public string OwnershipName
        {
            get { return _OwnershipName; }
            set { _OwnershipName = value; }
        }

        private string _OwnershipDesc;
        /// <summary>
        /// 所有者描述
        /// </summary>
        [DataMember]
        public string OwnershipDesc
        {
            get { return _OwnershipDesc; }
            set { _OwnershipDesc = value; }
        }

        private Guid _RoleID;
        /// <summary>
        /// 角色ID
        /// </summary>
        [DataMember]
        public Guid RoleID
        {
            get { return _RoleID; }
            set { _RoleID = value; }
        }

        /// <summary>
        /// Names and descriptions are copies stored next to the IDs; nothing here keeps them in
        /// step with the IDs.
        /// </summary>
        private string _RoleName;
        /// <summary>
        /// 角色名称
        /// </summary>
        [DataMember]
        public string RoleName
        {
            get { return _RoleName; }
            set { _RoleName = value; }
        }

        private string _RoleDesc;
        /// <summary>
        /// 角色描述
        /// </summary>
        [DataMember]
        public string RoleDesc
        {
            get { return _RoleDesc; }
            set { _RoleDesc = value; }
        }
    }
}
