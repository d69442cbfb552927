/*
 * Builds a POST request to /notes/folder whose pid and name are stored in the inherited Paramters
 * collection under plain keys, both empty at first. It also declares the reply,
 * CreateFolderResult, whose folder field holds the new folder's id, name and create_at.
 */
namespace Q.MainExecute.Services.WebAPI
{
    class CreateFolderItem : HttpWebAPI_Base<CreateFolderResult>
    {
        public string pid
        {
            get { return Paramters["pid"]; }
            set { Paramters["pid"] = value; }
        }

        public string name
        {
            get { return Paramters["name"]; }
            set { Paramters["name"] = value; }
        }

        /// <summary>
        /// This is the tree node tied to the request. It lives only on the request object and is
        /// never written into Paramters.
        /// </summary>
        private Q.MainExecute.Views.UCs.NoteFolderTreeViewItem _par;

        public Q.MainExecute.Views.UCs.NoteFolderTreeViewItem Parent
        {
            get { return _par; }
            set { _par = value; }

        }

        public CreateFolderItem()
        {
            Method = HttpMethod.POST;
            RUrl = "/notes/folder";
            pid = "";
            name = "";
        }
    }

    class FolderInfo
    {
        public long id { get; set; }
        public string name { get; set; }
        public long create_at { get; set; }
    }
    class CreateFolderResult : Models.APIResult.ResultModelBase
    {
        public FolderInfo folder { get; set; }
    }
}
