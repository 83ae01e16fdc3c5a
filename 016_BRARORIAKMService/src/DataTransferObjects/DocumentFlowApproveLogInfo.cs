/*
 * Data contract for one approval log entry: who approved, the option and remark given, and when.
 * Properties pass straight through to private fields with no checks, and the value-type members
 * fall back to Guid.Empty or DateTime.MinValue when never set.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class DocumentFlowApproveLogInfo
    {
        private Guid _id;
        private Guid _documentFlowLogID;
        private string _option;
        private string _remark;
        private string _approveByName;
        private Guid _approveByID;
        private DateTime _approveTime;
        /// <summary>
        /// The parameterless constructor leaves every field at its default.
        /// </summary>
        public DocumentFlowApproveLogInfo()
        {

        }
        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public Guid WorkflowInstanceID
        {
            // WorkflowInstanceID reads and writes _documentFlowLogID, so these two names refer to
            // one stored value.
            get { return _documentFlowLogID; }
            set { _documentFlowLogID = value; }
        }

        [DataMember]
        public string Option
        {
            get { return _option; }
            set { _option = value; }
        }

        [DataMember]
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }

        [DataMember]
        public string ApproveByName
        {
            get { return _approveByName; }
            set { _approveByName = value; }
        }

        [DataMember]
        public Guid ApproveByID
        {
            get { return _approveByID; }
            set { _approveByID = value; }
        }

        [DataMember]
        public DateTime ApproveTime
        {
            get { return _approveTime; }
            set { _approveTime = value; }
        }
    }
}
