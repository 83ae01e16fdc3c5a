/*
 * Carries a name filter, an optional validity flag and paging values for a score-level list query.
 * It is serialized as a data contract through get/set properties over private fields.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetScoreLevelListCriteria : CriteriaBase
    {
        #region Public Properties

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Nullable, so the caller can send no value at all instead of forcing true or false.
        /// </summary>
        [DataMember]
        public bool? IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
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

        private string _name;
        private bool? _isValid;
        private int _pageIndex;
        private int _pageSize;

        #endregion 
    }
}
