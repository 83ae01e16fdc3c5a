/*
 * Data-contract filter holding one user identifier; the Guid is non-nullable, so every request
 * carries some value for it.
 */
using System;

namespace BRARORIA.KM.Service.Criterias
{
    [System.Runtime.Serialization.DataContract]
    public class GetDocumentWorkflowDefinitionListCriteria : CriteriaBase
    {

        /// <summary>
        /// 用户编号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid UserID { get; set; }
    }
}
