/*
 * A serializable data contract for one view of a document: the log ID, the DocumentID viewed, the
 * viewer's ID, name and IP, and the ViewTime. Each field is exposed through a plain get/set
 * property marked DataMember, with no checks and no derived values.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class DocumentViewLogInfo
    {
        Guid _id;
        Guid _documentID;
        Guid _viewByID;
        string _viewByName;
        DateTime _viewTime;
        string _viewByIP;

        /// <summary>
        /// The public parameterless constructor leaves every field at its default: Guid.Empty for
        /// the IDs, null for the strings and DateTime.MinValue for ViewTime.
        /// </summary>
        public DocumentViewLogInfo()
        { }

        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public Guid DocumentID
        {
            get { return _documentID; }
            set { _documentID = value; }
        }

        [DataMember]
        public Guid ViewByID
        {
            get { return _viewByID; }
            set { _viewByID = value; }
        }

        [DataMember]
        public string ViewByName
        {
            get { return _viewByName; }
            set { _viewByName = value; }
        }

        [DataMember]
        public DateTime ViewTime
        {
            get { return _viewTime; }
            set { _viewTime = value; }
        }

        [DataMember]
        public string ViewByIP
        {
            get { return _viewByIP; }
            set { _viewByIP = value; }
        }
    }
}
