/*
 * Describes a GET request to /api/note for one note, keyed only by note_id in Paramters.
 * IsOpenFolder, FolderId, NoteId, FileNameList and newTagName are client-side state carried with
 * the request and never written into Paramters.
 */
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Views.UCs;
using System.Collections.Generic;

namespace Q.MainExecute.Services.WebAPI
{
    class GetNoteDetailItem : HttpWebAPI_Base<NoteDetailItemModel>
    {
        internal string newTagName;

        /// <summary>
        /// 对应的 note_id 参数
        /// </summary>
        public string note_id
        {
            get
            {
                return Paramters["note_id"];
            }
            set
            {
                Paramters["note_id"] = value;
            }
        }

        /// <summary>
        /// 是否打开了所属文件夹
        /// </summary>
        public bool IsOpenFolder { get; set; }

        /// <summary>
        /// 父节点ID
        /// </summary>
        public long FolderId { get; set; }

        /// <summary>
        /// 当前笔记ID。在线才使用的属性
        /// </summary>
        public long NoteId { get; set; }

        /// <summary>
        /// 所有文件列表。创建后，用于判断本地是否存在的标记
        /// </summary>
        public List<string> FileNameList { get; internal set; }

        public GetNoteDetailItem()
        {
            // Unlike the folder request, note_id gets no default here, so it stays unset until a
            // caller assigns it.
            this.RUrl = "/api/note";
            this.Method = HttpMethod.GET;
        }
    }
}
