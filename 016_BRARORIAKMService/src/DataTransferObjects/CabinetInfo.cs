/*
 * Transfers one cabinet record across the service boundary. The record holds its ID, name and
 * description, address/user/password strings for a file server and an index server, a validity
 * flag, who added it and when, and a list of key/value extension entries. The constructor creates
 * an empty extension list so code that builds a CabinetInfo can add to ExtendProperties straight
 * away. Each extension entry is a nested data contract that names its cabinet through CabinetID
 * and keeps its own add and update audit fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class CabinetInfo
    {
        #region ctor
        /// <summary>
        /// Data-contract deserialization does not run constructors, so on a received object the
        /// list comes from the message, not from this line.
        /// </summary>
        public CabinetInfo()
        {
            _extendProperties = new List<CabinetExtendInfo>();
        }
        #endregion
        #region Properties

        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        /// <summary>
        /// FileServerAddress, FileServerUser and FileServerPwd form one address/user/password trio.
        /// The three IndexServer properties below repeat the same pattern, and each is a plain
        /// string member.
        /// </summary>
        [DataMember]
        public string FileServerAddress
        {
            get { return _fileserveraddress; }
            set { _fileserveraddress = value; }
        }

        [DataMember]
        public string FileServerUser
        {
            get { return _fileserveruser; }
            set { _fileserveruser = value; }
        }

        [DataMember]
        public string FileServerPwd
        {
            get { return _fileserverpwd; }
            set { _fileserverpwd = value; }
        }

        [DataMember]
        public string IndexServerAddress
        {
            get { return _indexserveraddress; }
            set { _indexserveraddress = value; }
        }

        [DataMember]
        public string IndexServerUser
        {
            get { return _indexserveruser; }
            set { _indexserveruser = value; }
        }

        [DataMember]
        public string IndexServerPwd
        {
            get { return _indexserverpwd; }
            set { _indexserverpwd = value; }
        }

        [DataMember]
        public bool IsValid
        {
            get { return _isvalid; }
            set { _isvalid = value; }
        }

        /// <summary>
        /// AddUser holds the adding user's Guid, while AddUserName carries a name as a separate
        /// member. Nothing in this class keeps the two in step.
        /// </summary>
        [DataMember]
        public Guid AddUser
        {
            get { return _adduser; }
            set { _adduser = value; }
        }

        [DataMember]
        public string AddUserName
        {
            get { return _adduserName; }
            set { _adduserName = value; }
        }

        /// <summary>
        /// DateTime with no initializer, so an unset AddTime is DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime AddTime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }

        /// <summary>
        /// The setter replaces the whole collection, including with null. The object keeps whatever
        /// list reference it is given.
        /// </summary>
        [DataMember]
        public List<CabinetExtendInfo> ExtendProperties
        {
            get { return _extendProperties; }
            set { _extendProperties = value; }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// The explicit Guid.Empty, null and false initializers equal the C# defaults, so they
        /// change nothing at run time.
        /// </summary>
        private Guid _id = Guid.Empty;
        private string _name = null;
        private string _desc = null;
        private string _fileserveraddress = null;
        private string _fileserveruser = null;
        private string _fileserverpwd = null;
        private string _indexserveraddress = null;
        private string _indexserveruser = null;
        private string _indexserverpwd = null;
        private bool _isvalid = false;
        private Guid _adduser = Guid.Empty;
        private string _adduserName;
        private DateTime _addtime;
        private List<CabinetExtendInfo> _extendProperties;

        /// <summary>
        /// One extension entry: Key, Title, Value and Desc strings tied to a cabinet by CabinetID,
        /// with audit fields for its creation and for an update.
        /// </summary>
        [DataContract]
        public class CabinetExtendInfo
        {
            private Guid _id = Guid.Empty;
            /// <summary>
            /// Nothing in this class ties CabinetID to the CabinetInfo whose ExtendProperties list
            /// holds the entry. The two are set independently.
            /// </summary>
            private Guid _cabinetid = Guid.Empty;
            private string _key = null;
            private string _title = null;
            private string _value = null;
            private string _desc = null;
            private Guid _adduser = Guid.Empty;
            private DateTime _addtime;
            /// <summary>
            /// The update pair is nullable, unlike AddUser and AddTime, so both can be null while
            /// the add pair always holds a value.
            /// </summary>
            private Guid? _updateuser;
            private DateTime? _updatetime;

            [DataMember]
            public Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }

            [DataMember]
            public Guid CabinetID
            {
                get { return _cabinetid; }
                set { _cabinetid = value; }
            }

            [DataMember]
            public string Key
            {
                get { return _key; }
                set { _key = value; }
            }

            [DataMember]
            public string Title
            {
                get { return _title; }
                set { _title = value; }
            }

            [DataMember]
            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }

            [DataMember]
            public string Desc
            {
                get { return _desc; }
                set { _desc = value; }
            }

            [DataMember]
            public Guid AddUser
            {
                get { return _adduser; }
                set { _adduser = value; }
            }

            [DataMember]
            public DateTime AddTime
            {
                get { return _addtime; }
                set { _addtime = value; }
            }

            [DataMember]
            public Guid? UpdateUser
            {
                get { return _updateuser; }
                set { _updateuser = value; }
            }

            [DataMember]
            public DateTime? UpdateTime
            {
                get { return _updatetime; }
                set { _updatetime = value; }
            }
        }

        #endregion
    }
}
