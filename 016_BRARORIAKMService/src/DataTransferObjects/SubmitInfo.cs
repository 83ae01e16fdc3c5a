/*
 * A serializable data contract that pairs a DocumentID and a UserID with an Aggree flag and an
 * Option string, all exposed as plain DataMember properties.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 文档提交的信息
    /// </summary>
    [DataContract]
    public class SubmitInfo
    {
        Guid _documentID;
        Guid _userID;
        /// <summary>
        /// A plain bool, so a value that is never set reads as false, with no separate unset state.
        /// </summary>
        bool _aggree;
        string _option;

        [DataMember]
        public Guid DocumentID
        {
            get { return _documentID; }
            set { _documentID = value; }
        }

        [DataMember]
        public Guid UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        [DataMember]
        public bool Aggree
        {
            get { return _aggree; }
            set { _aggree = value; }
        }

        [DataMember]
        public string Option
        {
            get { return _option; }
            set { _option = value; }
        }
    }
}
