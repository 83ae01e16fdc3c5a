/*
 * Response contract for saving a favorites folder. Its nested body returns a single Guid in Result
 * rather than a bool, so the save's outcome comes back as an identifier and not as a success flag.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    [DataContract]
    public class SaveFavoritesFolderInfoResponse : ResponseBase
    {
        #region 字段

        private SaveFavoritesFolderInfoBody _Body;

        #endregion

        #region 属性

        [DataMember]
        public SaveFavoritesFolderInfoBody Body
        {
            get { return _Body; }
            set { _Body = value; }
        }


        #endregion

        #region 子类

        [DataContract]
        public class SaveFavoritesFolderInfoBody
        {
            private Guid _Result;

            [DataMember]
            public Guid Result
            {
                get { return _Result; }
                set { _Result = value; }
            }
        }
        #endregion
    }
}
