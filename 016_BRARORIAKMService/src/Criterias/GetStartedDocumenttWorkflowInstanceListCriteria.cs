/*
 * Data contract for asking for a paged list of workflow instances. The user filter is a nullable
 * Guid, unlike the paging members. Those are plain ints that read as zero when a caller leaves
 * them unset.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 发起文档工作流实例列表
    /// </summary>
    [DataContract]
    public class GetStartedDocumenttWorkflowInstanceListCriteria : CriteriaBase
    {
        #region 字段

        private Guid? _UserID;
        private int _PageIndex;
        private int _PageSize;

        #endregion

        #region 属性

        [DataMember]
        public Guid? UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        [DataMember]
        public int PageIndex
        {
            get { return _PageIndex; }
            set { _PageIndex = value; }
        }

        [DataMember]
        public int PageSize
        {
            get { return _PageSize; }
            set { _PageSize = value; }
        }

        #endregion
    }
}
