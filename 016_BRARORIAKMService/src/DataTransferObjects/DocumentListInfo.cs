/*
 * Flat, serializable view of one document for list results. It combines the document's own fields
 * with display names of related folder, department, category and users, plus workflow links and
 * counters. It holds no behaviour; each property is a serialized member set by whoever fills the
 * list.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// Both attributes are applied. DataContractSerializer serializes only the [DataMember]
    /// properties, while [Serializable] also marks the type for runtime serializers that work on
    /// fields.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DocumentListInfo
    {
        #region Properties

		[DataMember]
		public System.Guid ID{get; set;}
		[DataMember]
		public System.Guid FolderID{get; set;}    
		[DataMember]
		public string FolderName { get; set; }
        [DataMember]
        public System.Guid DepartmentID { get; set; }    
        [DataMember]
        public string DepartmentName { get; set; }
		[DataMember]
		public string Content{get; set;}
		[DataMember]
		public string Title{get; set;}
		[DataMember]
		public string Name{get; set;}
		[DataMember]
		public string Lable{get; set;}
		[DataMember]
		public string Desc{get; set;}
		/// <summary>
		/// The nullable members (expiry, category, publisher, publish time and both workflow IDs)
		/// can be sent empty. Non-nullable ones such as CreateByID and CreateTime fall back to
		/// Guid.Empty and DateTime.MinValue if never set.
		/// </summary>
		[DataMember]
        public System.Nullable<System.DateTime> ExpiredTime { get; set; }    
		[DataMember]
        public System.Nullable<System.Guid> CategaryID { get; set; }
		[DataMember]
        public string CategaryName { get; set; }
		[DataMember]
		public bool IsValid{get; set;}
		[DataMember]
		public DocumentState State{get; set;}
		[DataMember]
		public DocumentType Type{get; set;}
		[DataMember]
		public string LatestlyVersion{get; set;}
		[DataMember]
        public System.Nullable<System.Guid> PublishByID { get; set; }
        [DataMember]
        public string PublishByName { get; set; }
        [DataMember]
        public System.Nullable<System.DateTime> PublishTime { get; set; }
		[DataMember]
		public System.Guid CreateByID{get; set;}
		[DataMember]
		public string CreateByName{get; set;}
		[DataMember]
		public System.DateTime CreateTime{get; set;}
		[DataMember]
		public int ViewCount{get; set;}
		[DataMember]
		public string Path{get; set;}
		[DataMember]
        public System.Nullable<System.Guid> WorkflowID { get; set; }
        [DataMember]
        public System.Nullable<System.Guid> WorkflowInstanceID { get; set; }
        [DataMember]
        public string FlowChartURL { get; set; }
        /// <summary>
        /// Plain bool members like IsNew and IsValid always serialize a value, false by default, so
        /// "not set" cannot be told apart from false.
        /// </summary>
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public System.Guid OtherID { get; set; }
        #endregion
    }
}
