/*
 * Describes a GET request to /api/notes for a page of notes in one folder. folder_id, pagesize,
 * pagenum and sortord each read and write the same-named entry in Paramters. Reading one returns
 * whatever was last assigned.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// 获取笔记列表的自定义调用封装类
    /// </summary>
    class GetNoteListItem : HttpWebAPI_Base<NoteListModel>
    {
        /// <summary>
        /// 根目录为空，子目录传递此值即可。目的是获取当前节点下的文件列表
        /// </summary>
        public string folder_id
        {
            get
            {
                return Paramters["folder_id"];
            }
            set
            {
                Paramters["folder_id"] = value;
            }
        }

        /// <summary>
        /// 分页数
        /// </summary>
        public string pagesize
        {
            get
            {
                return Paramters["pagesize"];
            }
            set
            {
                // Paging values are text, for example pagesize = "20", and are stored as given
                // without validation.
                Paramters["pagesize"] = value;
            }
        }

        /// <summary>
        /// 当前页数
        /// </summary>
        public string pagenum
        {
            get
            {
                return Paramters["pagenum"];
            }
            set
            {
                Paramters["pagenum"] = value;
            }
        }

        /// <summary>
        /// 排序方向
        /// </summary>
        public string sortord
        {
            get
            {
                return Paramters["sortord"];
            }
            set
            {
                Paramters["sortord"] = value;
            }
        }

        public GetNoteListItem()
        {
            // No parameters are preset here, not even folder_id, so only the ones a caller assigns
            // are placed in Paramters.
            this.RUrl = "/api/notes";
            this.Method = HttpMethod.GET;
        }
    }
}
