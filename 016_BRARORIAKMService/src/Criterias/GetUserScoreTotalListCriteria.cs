/*
 * Carries an optional user, an optional level and paging values for a query over per-user score
 * totals. Each member is a data-contract property that reads and writes a private field.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetUserScoreTotalListCriteria : CriteriaBase
    {
        #region Public Properties
        [DataMember]
        public Guid? UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// int? so the level can be sent as null, which stays distinct from an explicit level of 0.
        /// </summary>
        [DataMember]
        public int? Level
        {
            get { return _level; }
            set { _level = value; }
        }

        [DataMember]
        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; }
        }

        [DataMember]
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        #endregion

        #region Attributes

        private Guid? _userId;
        private int? _level;
        private int _pageIndex;
        private int _pageSize;

        #endregion
    }
}
