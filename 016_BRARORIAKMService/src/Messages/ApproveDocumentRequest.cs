/*
 * Request message for approving a document. The header comes from RequestBase, and Body holds the
 * document, workflow, operator and approver IDs plus the decision, a remark and free-form extra
 * properties. ApproveDocumentBody is nested, so its C# name is scoped by this class and doesn't
 * clash with the ApproveDocumentBody nested in ApproveDocumentResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class ApproveDocumentRequest:RequestBase
    {
        private ApproveDocumentBody _body;
        [DataMember]
        public ApproveDocumentBody Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [DataContract]
        public class ApproveDocumentBody
        {
            private Guid _documentID;
            private Guid _publishByID;
            private Guid _workflowInstanceID;
            private Guid _workflowItemInstanceID;
            private Guid _operatorInstanceID;
            /// <summary>
            /// An omitted member arrives as false, the bool default.
            /// </summary>
            private bool _isAggree;
            private string _remark;
            private Guid _approveByID;
            /// <summary>
            /// Values are typed object, so any value type the serializer doesn't handle natively
            /// must be registered as a known type, or serialization fails.
            /// </summary>
            private Dictionary<string, object> _extendProperties;
            /// <summary>
            /// Starts ExtendProperties as an empty dictionary, so code building a request can add
            /// entries without a null check. DataContractSerializer doesn't run constructors when
            /// it deserializes, so on the receiving side the dictionary is null if the sender
            /// omitted it.
            /// </summary>
            public ApproveDocumentBody()
            {
                ExtendProperties = new Dictionary<string, object>();
            }

            [DataMember]
            public Guid DocumentID
            {
                get { return _documentID; }
                set { _documentID = value; }
            }

            [DataMember]
            public Guid PublishByID
            {
                get { return _publishByID; }
                set { _publishByID = value; }
            }

            [DataMember]
            public Guid WorkflowInstanceID 
            {
                get { return _workflowInstanceID; }
                set { _workflowInstanceID = value; }
            }

            [DataMember]
            public Guid WorkflowItemInstanceID 
            {
                get { return _workflowItemInstanceID; }
                set { _workflowItemInstanceID = value; }
            }

            [DataMember]
            public Guid OperatorInstanceID 
            {
                get { return _operatorInstanceID; }
                set { _operatorInstanceID = value; }
            }

            [DataMember]
            public bool IsAggree 
            {
                get { return _isAggree; }
                set { _isAggree = value; }
            }

            [DataMember]
            public string Remark 
            {
                get { return _remark; }
                set { _remark = value; }
            }

            [DataMember]
            public Guid ApproveByID
            {
                get { return _approveByID; }
                set { _approveByID = value; }
            }
            [DataMember]
            public Dictionary<string, object> ExtendProperties 
            {
                get { return _extendProperties; }
                set { _extendProperties = value; }
            }
        }
    }
}
