/*
 * Pairs a list of items with a separate total count; both start unset, and TotalCount is not tied
 * to Results.Count.
 */
using System;
using System.Collections.Generic;

namespace BRARORIA.KM.Core.Common
{
    [Serializable()]
    public class TotalList<T>
    {
        private List<T> _Results;
        /// <summary>
        /// 集合
        /// </summary>
        public List<T> Results
        {
            get { return _Results; }
            set { _Results = value; }
        }

        private int _TotalCount;
        /// <summary>
        /// 总数量
        /// </summary>
        public int TotalCount
        {
            get { return _TotalCount; }
            set { _TotalCount = value; }
        }
    }
}
