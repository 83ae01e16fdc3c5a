/*
 * Carries one score entry for a user across the service boundary. It records which user, how many
 * points, the score function and ScoreType behind it, when it was scored, the record it refers to,
 * a validity flag, and who added it and when. Every member is a plain data-contract property over
 * a private field, with no checks or derived values.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 用户经验值详细信息
    /// </summary>
    [DataContract]
    public class UserScoreInfo
    {
        #region ctor
        /// <summary>
        /// The empty constructor leaves every field at its default: empty Guids, null strings, 0
        /// for Score, false for IsValid, the enum's zero value for ScoreType, and DateTime.MinValue
        /// for both times.
        /// </summary>
        public UserScoreInfo()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// ID reads and writes _scoreid, so the property and field names differ.
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get { return _scoreid; }
            set { _scoreid = value; }
        }

        [DataMember]
        public Guid UserID
        {
            get { return _userid; }
            set { _userid = value; }
        }

        [DataMember]
        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// A signed int, so nothing here stops a negative value.
        /// </summary>
        [DataMember]
        public int Score
        {
            get { return _score; }
            set { _score = value; }
        }

        [DataMember]
        public Guid ScoreFunctionID
        {
            get { return _scorefunctionid; }
            set { _scorefunctionid = value; }
        }

        /// <summary>
        /// ScoreFunctionName and UserName travel beside their IDs as separate members. The class
        /// does not keep a name matched to its Guid.
        /// </summary>
        [DataMember]
        public string ScoreFunctionName
        {
            get { return _scorefunctionname; }
            set { _scorefunctionname = value; }
        }

        [DataMember]
        public ScoreType ScoreType
        {
            get { return _scoretype; }
            set { _scoretype = value; }
        }

        [DataMember]
        public DateTime ScoreTime
        {
            get { return _scoretime; }
            set { _scoretime = value; }
        }

        /// <summary>
        /// Not nullable, so an entry whose RefrenceID is never set serializes as the default Guid.
        /// </summary>
        [DataMember]
        public Guid RefrenceID
        {
            get { return _refrenceid; }
            set { _refrenceid = value; }
        }

        [DataMember]
        public bool IsValid
        {
            get { return _isvalid; }
            set { _isvalid = value; }
        }

        [DataMember]
        public Guid AddUserID
        {
            get { return _adduserid; }
            set { _adduserid = value; }
        }

        [DataMember]
        public DateTime AddTime
        {
            get { return _addtime; }
            set { _addtime = value; }
        }

        #endregion

        #region Attributes
        private Guid _scoreid;
        private Guid _userid;
        private string _username;
        private int _score;
        private Guid _scorefunctionid;
        private string _scorefunctionname;
        private ScoreType _scoretype;
        private DateTime _scoretime;
        private Guid _refrenceid;
        private bool _isvalid;
        private Guid _adduserid;
        private DateTime _addtime;
        #endregion
    }
}
