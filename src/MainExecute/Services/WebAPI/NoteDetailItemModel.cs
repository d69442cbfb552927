using Q.MainExecute.Models.APIResult;
using System;
using System.Collections.Generic;

namespace Q.MainExecute.Services.WebAPI
{
    class NoteDetailItemModel : ResultModelBase
    {
        /// <summary>
        /// Holds the whole note body, with its tags and attachments, beneath the common result
        /// fields.
        /// </summary>
        public NoteDetailModel note { get; set; }
    }

    class NoteDetailModel
    {
        /// <summary>
        /// 笔记ID
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// 所属文件夹ID
        /// </summary>
        public long folder_id { get; set; }

        /// <summary>
        /// 所占用磁盘空间（字节数）
        /// </summary>
        public long size { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime create_at { get; set; }

        /// <summary>
        /// 上次修改日期(本地存储时，作为当前笔记的版本号，用于同步时判断是否笔记被修改过)
        /// </summary>
        public DateTime update_at { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 正文内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 是否为Markdown笔记
        /// </summary>
        public bool? is_markdown { get; set; }

        /// <summary>
        /// 摘要信息
        /// </summary>
        public string summary { get; set; }

        /// <summary>
        /// 散列值
        /// </summary>
        public string content_digest { get; set; }

        /// <summary>
        /// 访问次数
        /// </summary>
        public int access_times { get; set; }

        /// <summary>
        /// 是否位于回收站:0:正常,1:删除到回收站
        /// </summary>
        public int trash { get; set; }

        public DateTime accept_at { get; set; }

        /// <summary>
        /// 所属标签项，因为可以包含多个，所以。是列表，表示多对多的关系
        /// </summary>
        public List<TagModelBase> tags { get; set; }


        /// <summary>
        /// 附件列表。有多个
        /// </summary>
        public List<AttachmentItemModel> attachments { get; set; }
    }

    /// <summary>
    /// 附加类
    /// </summary>
    class AttachmentItemModel
    {
        /// <summary>
        /// 附件大小（字节数）
        /// </summary>
        public long size { get; set; }

        /// <summary>
        /// 附件类型:0:图片，1:语音，2文档
        /// </summary>
        public AttachmentItemCategory type { get; set; }

        /// <summary>
        /// 散列值
        /// </summary>
        public string digest { get; set; }

        /// <summary>
        /// This id is what GetAttachItem uses as its Id when downloading the file.
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 本地文件路径。文件状态为3时，直接读取此处信息，如果不存在或为空，状态改为2，先从网络获取文件
        /// </summary>
        public string LocalFilePath { get; set; }

        /// <summary>
        /// 获取附件时的文件状态为3时，直接读取此处信息.如果为2，从网络获取文件
        /// </summary>
        public int FileState { get; set; }
    }
}
