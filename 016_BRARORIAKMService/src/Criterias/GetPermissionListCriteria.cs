/*
 * Defines the data-contract criteria for listing permissions: the resource type to filter on and a
 * three-state validity filter.
 */
using System;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    ///获取权限列表查询条件
    /// </summary>
    [DataContract]
    public class GetPermissionListCriteria:CriteriaBase
    {
        /// <summary>
        /// 获取或设置权限类型
        /// </summary>
        [DataMember]
        public PermissionResourceType Type
        {
            // An enum, so it is never null. An unset value deserializes as the enum value 0.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置一个值，指示是否获取所有的，空值表示获取所有的，True表示获取生效的，False表示获取不生效的
        /// </summary>
        [DataMember]
        public bool? IsValid
        {
            get;
            set;
        }

        
    }
}
