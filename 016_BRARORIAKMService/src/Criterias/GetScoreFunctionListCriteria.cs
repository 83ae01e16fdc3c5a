/*
 * Search criteria sent as a data contract. Name, IsValid, PageIndex and PageSize are its
 * serialized members, and it adds them to what CriteriaBase supplies.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    [DataContract]
    public class GetScoreFunctionListCriteria : CriteriaBase
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool? IsValid { get; set; }
        [DataMember]
        public int PageIndex { get; set; }
        [DataMember]
        public int PageSize { get; set; }
    }   
}
