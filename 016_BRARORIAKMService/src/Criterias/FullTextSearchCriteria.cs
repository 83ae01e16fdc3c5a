using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 全文检索条件类
    /// </summary>
    [DataContract]
    public class FullTextSearchCriteria : CriteriaBase
    {
        /// <summary>
        /// 高级搜索条件类
        /// </summary>
        [DataMember]
        public FullTextSearchSeniorOption SeniorOption { get; set; }

        /// <summary>
        /// 关键字
        /// </summary>
        [DataMember]
        public string Key { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页显示数据量
        /// </summary>
        [DataMember]
        public int PageSize { get; set; }
    }
}
