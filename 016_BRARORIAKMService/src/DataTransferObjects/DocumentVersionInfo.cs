/*
 * Data-contract record of one document version: its own identifier, the owning document, a version
 * label held as a string, and who added it and when. Each property is a plain pass-through to a
 * private field, and only the properties are marked DataMember, so they alone are serialized.
 */
using System;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [System.Runtime.Serialization.DataContract]
    public class DocumentVersionInfo
    {
        private Guid _id;
        
        private Guid _documentID;
        
        private string _version;
        
        private Guid _addUserID;
        
        private string _addUserName;
        
        private DateTime _addTime;
        
        [System.Runtime.Serialization.DataMember]
        public Guid ID {
            get {
                return this._id;
            }
            set {
                this._id = value;
            }
        }
        
        [System.Runtime.Serialization.DataMember]
        public Guid DocumentID {
            get {
                return this._documentID;
            }
            set {
                this._documentID = value;
            }
        }
        
        /// <summary>
        /// Version is free text, so sorting by it compares strings rather than numbers; for
        /// example, an ordinal comparison puts "10" before "9".
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Version {
            get {
                return this._version;
            }
            set {
                this._version = value;
            }
        }
        
        [System.Runtime.Serialization.DataMember]
        public Guid AddUserID {
            get {
                return this._addUserID;
            }
            set {
                this._addUserID = value;
            }
        }
        
        [System.Runtime.Serialization.DataMember]
        public string AddUserName {
            get {
                return this._addUserName;
            }
            set {
                this._addUserName = value;
            }
        }
        
        /// <summary>
        /// AddTime is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime AddTime {
            get {
                return this._addTime;
            }
            set {
                this._addTime = value;
            }
        }
    }
}
