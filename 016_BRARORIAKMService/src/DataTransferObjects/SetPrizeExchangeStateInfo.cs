/*
 * Message data for setting a prize exchange's state. It holds the target ID, the new state, the ID
 * of who set it and a remark, each exposed as a serialized property.
 */
using System;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class SetPrizeExchangeStateInfo
    {
        /// <summary>
        /// Fields are private and carry no [DataMember], so only the public properties appear on
        /// the wire. Renaming a field does not change the contract, but renaming a property does.
        /// </summary>
        private Guid _id;
        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private PrizeExchangeState _state;
        [DataMember]
        public PrizeExchangeState State
        {
            get { return _state; }
            set { _state = value; }
        }
        private Guid _setByID;
        [DataMember]
        public Guid SetByID
        {
            get { return _setByID; }
            set { _setByID = value; }
        }
        private string _remark;
        [DataMember]
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
