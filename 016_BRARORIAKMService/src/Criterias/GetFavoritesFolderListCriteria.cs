/*
 * Defines the data-contract criteria for listing a user's favorites folders, narrowed by an
 * optional parent folder and an optional flag for walking below that parent.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;
namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 表示查询收藏夹列表条件
    /// </summary>
    [DataContract]
    public class GetFavoritesFolderListCriteria : CriteriaBase
    {
        /// <summary>
        /// 获取或设置父节点标识
        /// </summary>
        [DataMember]
        public Guid? ParentID
        {
            // Nullable, so an absent parent can be told apart from any real folder Guid.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置用户标识
        /// </summary>
        [DataMember]
        public Guid UserID
        {
            get;
            set;
        }

        
        /// <summary>
        /// 获取或设置一个指示，是否获取子孙级收藏夹
        /// </summary>
        [DataMember]
        public bool? IncludeDescendants
        {
            // A nullable bool has three states (null, true, false), and the code that reads it
            // decides what null means.
            get;
            set;
        }
       
    }
}
