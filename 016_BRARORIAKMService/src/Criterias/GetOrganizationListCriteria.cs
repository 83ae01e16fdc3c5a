/*
 * Data-contract filter for listing organizations by parent, name, validity and whether descendants
 * are included, with every filter able to be left unset.
 */
#region

using System;

#endregion

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// ParentID, IsValid and IncludeDescendants are nullable, so each has three states: null is
    /// distinct from false or a value, which lets a consumer tell an omitted filter from an
    /// explicit one; Name may likewise be null.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GetOrganizationListCriteria : CriteriaBase
    {
        /// <summary>
        /// 父机构编号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid? ParentID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool? IsValid { get; set; }

        /// <summary>
        /// 是否包含子机构
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool? IncludeDescendants { get; set; }
    }
}
