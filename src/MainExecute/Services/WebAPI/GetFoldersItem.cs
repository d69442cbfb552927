/*
 * Describes a GET request to /api/folders for the folders under folder_id, which is stored in the
 * shared Paramters collection. ParentItem holds the tree node that the result belongs under.
 */
using Q.MainExecute.Models.APIResult;
using Q.MainExecute.Views.UCs;

namespace Q.MainExecute.Services.WebAPI
{
    class GetFoldersItem : HttpWebAPI_Base<FoldersItemModel>
    {
        /// <summary>
        /// 根目录为空，子目录传递此值即可
        /// </summary>
        public string folder_id {
            get {
                return Paramters["folder_id"];
            }
            set {
                Paramters["folder_id"] = value;
            }
        }

        /// <summary>
        /// 父节点。此处为非后台信息。但是，使用TreeView模块必须使用以满足。属性页面写这个属性，显得怪异
        /// </summary>
        public NoteFolderTreeViewItem ParentItem { get; set; }

        public GetFoldersItem()
        {
            this.Method = HttpMethod.GET;
            this.RUrl = "/api/folders";
            // The request starts at the root folder, and callers set a folder's id to list its
            // children.
            this.folder_id = null;
        }
    }
}
