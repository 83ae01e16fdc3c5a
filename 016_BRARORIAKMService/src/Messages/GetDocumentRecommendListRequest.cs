/*
 * Request contract that wraps a GetDocumentRecommendListCriteria as its Body on top of
 * RequestBase. The property only stores and returns the object, which stays null until it is
 * assigned.
 */
using System.Runtime.Serialization;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentRecommendListRequest : RequestBase
    {
        #region 字段

        private GetDocumentRecommendListCriteria _Body;

        #endregion

        #region 属性

        [DataMember]
        public GetDocumentRecommendListCriteria Body
        {
            get { return _Body; }
            set { _Body = value; }
        }

        #endregion
    }
}
