/*
 * Data contract describing one prize exchange record: the user, the prize, how many were
 * exchanged, its state and the confirmation details. Every property passes straight through to a
 * private field, with no validation or derived values. The confirmation members are nullable or
 * reference types, so they can all be left unset. The other value-type members always hold a
 * value, defaulting to Guid.Empty, zero, the enum's zero value or DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class PrizeExchangeInfo
    {
        private Guid _id;
        private Guid _userID;
        private string _userName;
        private Guid _prizeID;
        private string _prizeName;
        private DateTime _exchangeTime;
        /// <summary>
        /// Nothing here checks the range of the count, so zero or negative values pass through
        /// unchanged.
        /// </summary>
        private int _number;
        /// <summary>
        /// If never set, this holds PrizeExchangeState's zero value, which need not be a named
        /// member of the enum.
        /// </summary>
        private PrizeExchangeState _state;
        /// <summary>
        /// Kept separate from _exchangeTime. Both are non-nullable and carry DateTime.MinValue when
        /// unset.
        /// </summary>
        private DateTime _addTime;
        /// <summary>
        /// Null when no confirmer is recorded. It pairs with the nullable _confirmTime below.
        /// </summary>
        private Guid? _confirmByID;
        private string _confirmByName;
        private string _confirmByRemark;
        private DateTime? _confirmTime;

        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public Guid UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        [DataMember]
        public Guid PrizeID
        {
            get { return _prizeID; }
            set { _prizeID = value; }
        }

        [DataMember]
        public string PrizeName
        {
            get { return _prizeName; }
            set { _prizeName = value; }
        }

        [DataMember]
        public DateTime ExchangeTime
        {
            get { return _exchangeTime; }
            set { _exchangeTime = value; }
        }

        [DataMember]
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        [DataMember]
        public PrizeExchangeState State
        {
            get { return _state; }
            set { _state = value; }
        }

        [DataMember]
        public DateTime AddTime
        {
            get { return _addTime; }
            set { _addTime = value; }
        }

        [DataMember]
        public Guid? ConfirmByID
        {
            get { return _confirmByID; }
            set { _confirmByID = value; }
        }

        [DataMember]
        public string ConfirmByName
        {
            get { return _confirmByName; }
            set { _confirmByName = value; }
        }

        [DataMember]
        public string ConfirmByRemark
        {
            get { return _confirmByRemark; }
            set { _confirmByRemark = value; }
        }

        [DataMember]
        public DateTime? ConfirmTime
        {
            get { return _confirmTime; }
            set { _confirmTime = value; }
        }
    }
}
