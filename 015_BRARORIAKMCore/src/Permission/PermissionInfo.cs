/*
 * Describes one permission: its ID, name and description, whether it is system-level and whether
 * it is valid, the resource type it applies to, and two integer positions, one for explicit and
 * one for implicit grants. All eight properties are data members with plain backing fields and no
 * checks.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 权限信息
    /// </summary>
    [DataContract]
    public class PermissionInfo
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
        /// IsSystem and IsValid both default to false on a new instance.
        /// </summary>
        private bool _IsSystem;
        /// <summary>
        /// 是否系统级
        /// </summary>
        [DataMember]
        public bool IsSystem
        {
            get { return _IsSystem; }
            set { _IsSystem = value; }
        }

        /// <summary>
        /// An enum from Core.Enum; if it is never set, it holds the enum's zero value.
        /// </summary>
        private PermissionResourceType _Type;
        /// <summary>
        /// 权限对应的资源类型
        /// </summary>
        [DataMember]
        public PermissionResourceType Type
        {
            get { return _Type; }
            set { _Type = value; }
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
        /// ExplicitPosition and ImplicitPosition are independent integers that default to 0.
        /// Nothing here ties one to the other or checks their range.
        /// </summary>
        private int _ExplicitPosition;
        /// <summary>
        /// 显式授权时的权限权位
        /// </summary>
        [DataMember]
        public int ExplicitPosition
        {
            get { return _ExplicitPosition; }
            set { _ExplicitPosition = value; }
        }

        private int _ImplicitPosition;
        /// <summary>
        /// 系统继承授权时的权限权位
        /// </summary>
        [DataMember]
        public int ImplicitPosition
        {
            get { return _ImplicitPosition; }
            set { _ImplicitPosition = value; }
        }
    }
}
