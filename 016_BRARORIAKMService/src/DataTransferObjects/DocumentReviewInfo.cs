/*
 * Carries one document review, with the reviewer's details, an optional link to another review and
 * the replies to it. The nested ReviewReplyInfo describes each reply and points back to both the
 * document and the review it answers. Both types are plain data contracts with no logic.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class DocumentReviewInfo
    {
        #region Properties
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public Guid DocumentID { get; set; }
        [DataMember]
        public short Point { get; set; }
        [DataMember]
        public string Remark { get; set; }
        [DataMember]
        public bool IsNotify { get; set; }
        /// <summary>
        /// RefrenceID is nullable, so a review without a referenced review sends null here.
        /// </summary>
        [DataMember]
        public Guid? RefrenceID { get; set; }
        /// <summary>
        /// The referenced review is embedded as a full nested object. Without IsReference on the
        /// contract, DataContractSerializer copies it by value and throws if reviews refer to each
        /// other in a cycle.
        /// </summary>
        [DataMember]
        public DocumentReviewInfo RefrenceReviewInfo { get; set; }
        [DataMember]
        public Guid ReviewByID { get; set; }
        [DataMember]
        public string ReviewByName { get; set; }
        [DataMember]
        public SexType ReviewBySex { get; set; }
        [DataMember]
        public string ReviewByIP { get; set; }
        [DataMember]
        public DateTime ReviewTime { get; set; }
        [DataMember]
        public bool IsAnonymous { get; set; }
        [DataMember]
        public bool IsValid { get; set; }
        /// <summary>
        /// Replies stays null unless the sender fills it, so readers should treat null and an empty
        /// list as possible.
        /// </summary>
        [DataMember]
        public List<ReviewReplyInfo> Replies { get; set; }
        #endregion

        /// <summary>
        /// Each reply repeats DocumentID alongside DocumentReviewID, so it can be matched to its
        /// document without loading the parent review.
        /// </summary>
        [DataContract]
        public class ReviewReplyInfo
        {
            #region Properties
            [DataMember]
            public Guid ID { get; set; }
            [DataMember]
            public Guid DocumentID { get; set; }
            [DataMember]
            public Guid DocumentReviewID { get; set; }
            [DataMember]
            public string Remark { get; set; }
            [DataMember]
            public Guid ReplyByID { get; set; }
            [DataMember]
            public SexType ReplyBySex { get; set; }
            [DataMember]
            public string ReplyByName { get; set; }
            [DataMember]
            public DateTime ReplyTime { get; set; }
            [DataMember]
            public bool IsValid { get; set; }
            #endregion
        }
    }
}
