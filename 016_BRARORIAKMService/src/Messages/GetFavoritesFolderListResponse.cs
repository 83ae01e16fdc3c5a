/*
 * Returns favorites folders to clients as a Body that holds a list of FavoritesFolderInfo plus a
 * total count. The body type is nested inside the response class and marked as a data contract of
 * its own.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档收藏文件夹的一个响应消息协定
    /// </summary>
    [DataContract]public class GetFavoritesFolderListResponse:ResponseBase 
    {
        /// <summary>
        /// Null until assigned, so a response can be sent with no body at all.
        /// </summary>
        private GetFavoritesFolderListBody _resultBody;
        /// <summary>
        /// 获取或设置文档收藏文件夹的响应消息主体
        /// </summary>
        [DataMember]
        public GetFavoritesFolderListBody Body
        {
            get { return _resultBody; }
            set { _resultBody = value; }
        }
        /// <summary>
        ///  获取文档收藏文件夹的响应消息协定中的消息体类
        /// </summary>
        [DataContract]
        public class GetFavoritesFolderListBody
        {
            private List<FavoritesFolderInfo> _folderList;
            /// <summary>
            /// Set separately from Result, and nothing here ties it to Result.Count, so a page of
            /// 10 rows can report a total of, say, 57 folders.
            /// </summary>
            private int _totalCount;
            /// <summary>
            /// 获取或设置文档收藏文件夹结果集
            /// </summary>
            [DataMember]
            public List<FavoritesFolderInfo> Result
            {
                get { return _folderList; }
                set { _folderList = value; }
            }
            /// <summary>
            /// 获取文档收藏文件夹总记录数
            /// </summary>
            [DataMember]
            public int TotalCount
            {
                get { return _totalCount; }
                set { _totalCount = value; }
            }
        }
    }
}
