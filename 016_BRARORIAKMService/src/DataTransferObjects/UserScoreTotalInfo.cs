/*
 * Serializable record of a user's score totals, holding positive and negative scores as separate
 * ints beside a numeric level and its name. Nothing here computes one value from another, so the
 * sender must fill each.
 */
using System;

using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class UserScoreTotalInfo
    {
        #region

        [DataMember]
        public Guid UserID { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string UserCode { get; set; }

        [DataMember]
        public int PositiveScore { get; set; }

        [DataMember]
        public int NegativeScore { get; set; }

        [DataMember]
        public int Level { get; set; }

        [DataMember]
        public string LevelName { get; set; }

        #endregion
    }
}
