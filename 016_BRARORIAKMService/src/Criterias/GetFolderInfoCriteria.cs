/*
 * Data contract holding a single folder identifier for a lookup. The serialized ID property only
 * reads and writes its backing field.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetFolderInfoCriteria : CriteriaBase
    {
        #region 字段

        private Guid _ID;

        #endregion

        #region 属性

        [DataMember]
        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        #endregion
    }
}
