/*
 * Holds a job's ID, name, description and validity flag as plain read-write properties. It is
 * marked [Serializable] but, unlike RoleInfo and UserInfo, has no data contract attributes.
 */
using System;
using System.Xml.Serialization;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// 职位信息
    /// </summary>
    [Serializable]
    public class JobInfo
    {
        private Guid _ID;
        /// <summary>
        /// ID
        /// </summary>
        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _Name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Desc;
        /// <summary>
        /// 说明
        /// </summary>
        public string Desc
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        /// <summary>
        /// Defaults to false, so a new JobInfo counts as invalid until this is set.
        /// </summary>
        private bool _IsValid;
        /// <summary>
        /// 是否有效
        /// </summary>
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

    }
}
