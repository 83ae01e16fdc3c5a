/*
 * Defines named permission values for documents, their attachments, their reviews and replies to
 * reviews, each as a public static instance of a Permission subclass. Every subclass constructor
 * stores the given string as PermissionFlag, which is the only thing that identifies the
 * permission. The static instances are created during the static initialization of their class,
 * before the class is first used, so callers share one instance per permission instead of
 * constructing their own. Each class groups the actions for one kind of target: document view,
 * edit, review and upload; attachment view, delete and download; review delete and reply; reply
 * delete.
 */
namespace BRARORIA.KM.PermissionAdapter
{
    /// <summary>
    /// 文档权限
    /// </summary>
    public class DocPermission : Permission
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="permission">权限</param>
        public DocPermission(string permission)
            : base()
        {
            // PermissionFlag has a protected setter in Permission, so it can be set only from a
            // subclass like this one; in the code shown, it is assigned only in these
            // constructors.
            this.PermissionFlag = permission;
        }

        /// <summary>
        /// 浏览文档
        /// </summary>
        public static DocPermission Doc_View = new DocPermission("");

        /// <summary>
        /// 编辑文档
        /// </summary>
        public static DocPermission Doc_Edit = new DocPermission("");

        /// <summary>
        /// 发布意见
        /// </summary>
        public static DocPermission Doc_AddReview = new DocPermission("");

        /// <summary>
        /// 上传附件
        /// </summary>
        public static DocPermission Doc_UploadAttachment = new DocPermission("");
    }

    /// <summary>
    /// 文档附件权限
    /// </summary>
    public class DocAttachmentPermission : Permission
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="permission">权限</param>
        public DocAttachmentPermission(string permission)
            : base()
        {
            // Stores the flag through the protected setter, just as the DocPermission constructor
            // does; attachment permissions are a separate type, so they cannot be passed where a
            // DocPermission is expected.
            this.PermissionFlag = permission;
        }

        /// <summary>
        /// 浏览附件
        /// </summary>
        public static DocAttachmentPermission Doc_Attachment_View = new DocAttachmentPermission("");

        /// <summary>
        /// 删除附件
        /// </summary>
        public static DocAttachmentPermission Doc_Attachment_Delete = new DocAttachmentPermission("");

        /// <summary>
        /// 下载附件
        /// </summary>
        public static DocAttachmentPermission Doc_Attachment_Download = new DocAttachmentPermission("");
    }

    /// <summary>
    /// 文档评论权限
    /// </summary>
    public class DocReviewPermission : Permission
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="permission">权限</param>
        public DocReviewPermission(string permission)
            : base()
        {
            // Stores the flag, following the same pattern as the other permission classes.
            this.PermissionFlag = permission;
        }

        /// <summary>
        /// 删除评论
        /// </summary>
        public static DocReviewPermission Doc_Review_Delete = new DocReviewPermission("");


        /// <summary>
        /// 添加评论的评论
        /// </summary>
        public static DocReviewPermission Doc_Reply_Add = new DocReviewPermission("");
    }

    /// <summary>
    /// 文档评论的评论权限
    /// </summary>
    public class DocReviewRelyPermission : Permission
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="permission">权限</param>
        public DocReviewRelyPermission(string permission)
            : base()
        {
            // Stores the flag; this type carries the single permission for deleting a reply.
            this.PermissionFlag = permission;
        }

        /// <summary>
        /// 删除意见
        /// </summary>
        public static DocReviewRelyPermission Doc_ReviewReply_Delete = new DocReviewRelyPermission("");
    }
}
