/*
 * Describes a resource by ID, name, description and validity, and holds the owner-to-role links
 * attached to it as OwnershipRoleInfo items. The data contract attributes let every property,
 * including that collection, be serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 资源信息
    /// </summary>
    [DataContract]
    public class ResourceInfo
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

        private string _Name;
        /// <summary>
        /// 名称
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Desc;
        /// <summary>
        /// 说明
        /// </summary>
        [DataMember]
        public string Desc
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        /// <summary>
        /// Defaults to false on a new instance.
        /// </summary>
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
        /// Declared as ICollection so any collection type can be assigned. No constructor fills it,
        /// so it stays null until set.
        /// </summary>
        private ICollection<OwnershipRoleInfo> _OwnershipRoles;
        /// <summary>
        /// 所有关系角色集合
        /// </summary>
        [DataMember]
        public ICollection<OwnershipRoleInfo> OwnershipRoles
        {
            get { return _OwnershipRoles; }
            set { _OwnershipRoles = value; }
        }
    }
}
