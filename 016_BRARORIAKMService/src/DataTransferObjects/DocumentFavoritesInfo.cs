/*
 * Serializable record of one document placed in a favorites folder. It links the entry's ID to a
 * folder ID, a document ID and the adding user, along with a title, a time and a remark, and holds
 * these without checks.
 */
using System;

using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    [DataContract]
    public class DocumentFavoritesInfo
    {
        #region

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid FavoritesFolderID { get; set; }

        [DataMember]
        public Guid DocumentID { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public Guid AddUserID { get; set; }

        [DataMember]
        public DateTime AddTime { get; set; }

        [DataMember]
        public string Remark { get; set; }

        #endregion
    }
}
