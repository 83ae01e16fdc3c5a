/*
 * Request message that wraps a GetDocumentViewLogListCriteria as its Body, so the list filters
 * travel as one data member on top of what RequestBase defines.
 */
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Base;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class GetDocumentViewLogListRequest : RequestBase
    {
        #region Public Properties
        [DataMember]
        public GetDocumentViewLogListCriteria Body
        {
            get { return _body; }
            set { _body = value; }
        }
        #endregion

        #region Attributes
        private GetDocumentViewLogListCriteria _body;
        #endregion
    }
}
