/*
 * Carries a query for resources with rights attached: a required resource id and an optional user
 * id, both serialized as data members.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 获取有权限的资源列表的查询条件
    /// </summary>
    [DataContract]public class GetOwnershipResourceListCriteria:CriteriaBase 
    {
        private Guid _resourceID;
        /// <summary>
        /// Nullable, so the user can be left out entirely, while the resource id always has a value
        /// and defaults to Guid.Empty.
        /// </summary>
        private Guid? _userID;

        /// <summary>
        /// 获取或设置资源的标识
        /// </summary>
        [DataMember]
        public Guid ResourceID
        {
            get { return _resourceID; }
            set { _resourceID = value; }
        }

        /// <summary>
        /// 获取或设置需要获取权限信息的用户
        /// </summary>
        [DataMember]
        public Guid? UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }
    }
}
