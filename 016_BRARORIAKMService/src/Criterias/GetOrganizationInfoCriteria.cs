/*
 * Carries a single organization id as the only data member of this query, and an id that is never
 * set is sent as Guid.Empty.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
	/// <summary>
	/// 获取机构信息的查询条件
	/// </summary>
	[DataContract]public class GetOrganizationInfoCriteria:CriteriaBase
	{
		private Guid _id;

  /// <summary>
        /// 机构的标识
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
  }
}
