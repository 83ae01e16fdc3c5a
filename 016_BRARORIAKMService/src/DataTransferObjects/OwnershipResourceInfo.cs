using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 资源归属信息数据传送对象
    /// </summary>
    [DataContract]
    public class OwnershipResourceInfo
    {
        /// <summary>
        /// 该信息主键ID
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// 资源ID
        /// </summary>
        [DataMember]
        public Guid ResourceID { get; set; }

        /// <summary>
        /// 资源名称
        /// </summary>
        [DataMember]
        public string ResourceName { get; set; }

        /// <summary>
        /// 资源类型
        /// </summary>
        [DataMember]
        public ResourceType ResourceType { get; set; }

        /// <summary>
        /// 归属ID
        /// </summary>
        [DataMember]
        public Guid OwnershipID { get; set; }

        /// <summary>
        /// 归属名称
        /// </summary>
        [DataMember]
        public string OwnershipName { get; set; }

        /// <summary>
        /// 归属的全名
        /// </summary>
        [DataMember]
        public string OwnershipFullName { get; set; }

        /// <summary>
        /// 归属类型
        /// </summary>
        /// <value>The type of the ownership.</value>
        [DataMember]
        public OwnerType OwnershipType { get; set; }

        /// <summary>
        /// 生效起始日期
        /// </summary>
        [DataMember]
        public string EffectDateFromString { get; set; }

        /// <summary>
        /// 生效起始日期
        /// </summary>
        public DateTime? EffectDateFrom
        {
            // Not a DataMember, so it is never serialized; it is recomputed from
            // EffectDateFromString on every read and parsed with the current thread culture.
            get 
			{
                // Starts at MinValue so that an unparsable or null string leaves the sentinel;
                // TryParse also writes MinValue on failure.
                DateTime dt = DateTime.MinValue;
                DateTime.TryParse(EffectDateFromString, out dt);
                // MinValue doubles as "no start date", so a string that parses to exactly
                // DateTime.MinValue is also reported as null. Example: "2020-01-01" gives that
                // date, while "" or "abc" gives null.
                if (dt == DateTime.MinValue)
                {
                    return null;
                }
                return dt;
            }
        }

        /// <summary>
        /// 生效截至日期
        /// </summary>
        [DataMember]
        public string EffectDateToString { get; set; }

        /// <summary>
        /// 生效截至日期
        /// </summary>
        public DateTime? EffectDateTo
        {
            // Same rule as EffectDateFrom: not serialized, derived from EffectDateToString on each
            // read, culture-dependent parsing.
            get 
			{
                DateTime dt = DateTime.MinValue;
                DateTime.TryParse(EffectDateToString, out dt);
                // Unparsable, null or empty text, or a value equal to MinValue, yields null,
                // meaning no end date.
                if (dt == DateTime.MinValue)
                {
                    return null;
                }
                return dt;
            }
        }

        /// <summary>
        /// 是否为资源拥有者
        /// </summary>
        [DataMember]
        public bool IsOwner { get; set; }

        /// <summary>
        /// 权限值，用二进制按位表示。最多64个功能点。
        /// </summary>
        [DataMember]
        public Int64 PermissionFlag { get; set; }

        /// <summary>
        /// 添加人ID
        /// </summary>
        [DataMember]
        public Guid AddUserID { get; set; }

        /// <summary>
        /// 添加人姓名
        /// </summary>
        [DataMember]
        public string AddUserName { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        [DataMember]
        public DateTime AddTime { get; set; }

        /// <summary>
        /// 资源继承路径
        /// </summary>
        [DataMember]
        public string InheritPath { get; set; }

        /// <summary>
        /// 资源归属的权限信息
        /// </summary>
        [DataMember]
        public List<OwnershipResourcePermissionInfo> Permissions { get; set; }

        #region OwnershipResourcePermissionInfo
        /// <summary>
        /// 资源归属的权限信息对象
        /// </summary>
        [DataContract]
        public class OwnershipResourcePermissionInfo
        {
            /// <summary>
            /// 该映射信息主键ID
            /// </summary>
            [DataMember]
            public Guid ID { get; set; }

            /// <summary>
            /// 归属ID
            /// </summary>
            [DataMember]
            public Guid OwnershipResourceId { get; set; }

            /// <summary>
            /// 权限ID
            /// </summary>
            [DataMember]
            public Guid PermissionId { get; set; }

            /// <summary>
            /// 权限名称
            /// </summary>
            [DataMember]
            public string PermissionName { get; set; }

            /// <summary>
            /// 是否为拒绝权限
            /// </summary>
            [DataMember]
            public bool? IsReject { get; set; }

            /// <summary>
            /// 是否为拒绝下级权限
            /// </summary>
            [DataMember]
            public bool? IsRejectForInherit { get; set; }

            /// <summary>
            /// 添加人ID
            /// </summary>
            [DataMember]
            public Guid AddUserID { get; set; }

            /// <summary>
            /// 添加人姓名
            /// </summary>
            [DataMember]
            public string AddUserName { get; set; }

            /// <summary>
            /// 添加时间
            /// </summary>
            [DataMember]
            public DateTime AddTime { get; set; }
        }
        #endregion
    }
}
