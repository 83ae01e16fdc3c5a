/*
 * Holds a role's ID, name, description and validity flag. It has both [Serializable] and data
 * contract attributes, so it works with formatters that need [Serializable] and with
 * DataContractJsonSerializer.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 角色信息
    /// </summary>
    [Serializable]
    [DataContract]
    public class RoleInfo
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
        /// UserInfo.IsRoleIn lowers this name and the requested name before comparing them, so
        /// "Editor" and "editor" count as the same role.
        /// </summary>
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

    }
}
