/*
 * Data-contract record of one attachment download: which document and attachment, who downloaded
 * it by identifier and name, and when. Each public property reads and writes its own private
 * backing field with no other logic. Only the properties carry DataMember, so the serializer sees
 * them and not the fields.
 */
#region

using System;
using BRARORIA.KM.Core.Organization;

#endregion

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [System.Runtime.Serialization.DataContract]
    public class AttachmentDownloadLogInfo
    {
        #region Constructor

        /// <summary>
        /// Sets nothing, so the strings start null and DownloadTime starts at DateTime.MinValue
        /// until a caller or the serializer assigns them.
        /// </summary>
        public AttachmentDownloadLogInfo()
        {
        }

        #endregion

        #region Private Field Members

        /// <summary>
        /// 编号
        /// </summary>
        private Guid _id;

        /// <summary>
        /// The document and attachment identifiers are both stored, so one log entry names the
        /// attachment and its document together. AttachmentName and DownloaderName are kept as text
        /// alongside the identifiers, so the entry can be shown without resolving those
        /// identifiers.
        /// </summary>
        private Guid _documentid;

        private string _attachmentname;

        private Guid _attachmentid;

        private Guid _downloaderID;

        private string _downloaderName;

        private DateTime _downloadTime;

        #endregion Private Field Members

        #region Public properties

        /// <summary>
        /// 编号
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public Guid DocumentID
        {
            get { return _documentid; }
            set { _documentid = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string AttachmentName
        {
            get { return _attachmentname; }
            set { _attachmentname = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public Guid AttachmentID
        {
            get { return _attachmentid; }
            set { _attachmentid = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public Guid DownloaderID
        {
            get { return _downloaderID; }
            set { _downloaderID = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string DownloaderName
        {
            get { return _downloaderName; }
            set { _downloaderName = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime DownloadTime
        {
            get { return _downloadTime; }
            set { _downloadTime = value; }
        }

        #endregion
    }
}
