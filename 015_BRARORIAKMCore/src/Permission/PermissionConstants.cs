using System;

namespace BRARORIA.KM.Core.Permission
{
    /// <summary>
    /// Permission names compared as strings; the values are display text, not keys.
    /// </summary>
    [Serializable]
    public class PermissionConstants
    {
        /// <summary>
        /// 管理
        /// </summary>
        public const string Admin = "管理";

        /// <summary>
        /// 管理附件
        /// </summary>
        public const string Attachment_Admin = "管理附件";
        /// <summary>
        /// 查看附件
        /// </summary>
        public const string Attachment_View = "查看附件";
        /// <summary>
        /// 打印附件
        /// </summary>
        public const string Attachment_Print = "打印附件";
        /// <summary>
        /// 下载附件
        /// </summary>
        public const string Attachment_DownLoad = "下载附件";
        /// <summary>
        /// 上传附件
        /// </summary>
        public const string Attachment_UpLoad = "上传附件";

        /// <summary>
        /// 管理者(作者)文档
        /// </summary>
        public const string Doc_Owner = "收藏";
        /// <summary>
        /// 收藏文档
        /// </summary>
        public const string Doc_Favorite = "收藏";
        /// <summary>
        /// 评论文档
        /// </summary>
        public const string Doc_Review = "评论";
        /// <summary>
        /// 推荐文档
        /// </summary>
        public const string Doc_Recommend = "分享";
        /// <summary>
        /// 查看文档
        /// </summary>
        public const string Doc_View = "查看文档";
    }
}
