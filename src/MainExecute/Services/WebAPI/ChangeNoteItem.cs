using Q.MainExecute.Models.APIResult;
using Newtonsoft.Json.Linq;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// PUT to /notes/change_note. Each string property is stored in Paramters under its own name,
    /// so changing a key string changes what the request carries.
    /// </summary>
    class ChangeNoteItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string note_id
        {
            get { return Paramters["note_id"]; }
            set { Paramters["note_id"] = value; }
        }

        public string folder_id
        {
            get { return Paramters["folder_id"]; }
            set { Paramters["folder_id"] = value; }
        }

        public string title
        {
            get { return Paramters["title"]; }
            set { Paramters["title"] = value; }
        }

        public string content
        {
            get { return Paramters["content"]; }
            set { Paramters["content"] = value; }
        }

        public string tags
        {
            get { return Paramters["tags"]; }
            set { Paramters["tags"] = value; }
        }

        public string create_time
        {
            get { return Paramters["create_time"]; }
            set { Paramters["create_time"] = value; }
        }

        /// <summary>
        /// Kept in a field rather than in Paramters, unlike the request values above.
        /// </summary>
        private string _surmer;
        public string surmer
        {
            get { return _surmer; }
            set { _surmer = value; }
        }

        /// <summary>
        /// Local flags; neither is written to Paramters.
        /// </summary>
        internal bool isAutoSave;
        internal bool isKbSave;

        public ChangeNoteItem()
        {
            RUrl = "/notes/change_note";
            Method = HttpMethod.PUT;
        }
    }

    /// <summary>
    /// PUT to /users/pswd with the old and new password.
    /// </summary>
    class ChangePwdItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string newpassword
        {
            get { return Paramters["newpassword"]; }
            set { Paramters["newpassword"] = value; }
        }

        public string oldpassword
        {
            get { return Paramters["oldpassword"]; }
            set { Paramters["oldpassword"] = value; }
        }

        public ChangePwdItem()
        {
            RUrl = "/users/pswd";
            Method = HttpMethod.PUT;
        }
    }

    /// <summary>
    /// PUT to /users/info; each setter writes only its own key into Paramters.
    /// </summary>
    class ChangeUserInfoItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string email
        {
            get { return Paramters["email"]; }
            set { Paramters["email"] = value; }
        }

        public string username
        {
            get { return Paramters["username"]; }
            set { Paramters["username"] = value; }
        }

        public string phone
        {
            get { return Paramters["phone"]; }
            set { Paramters["phone"] = value; }
        }

        public string vcode
        {
            get { return Paramters["vcode"]; }
            set { Paramters["vcode"] = value; }
        }

        public string password
        {
            get { return Paramters["password"]; }
            set { Paramters["password"] = value; }
        }

        public ChangeUserInfoItem()
        {
            RUrl = "/users/info";
            Method = HttpMethod.PUT;
        }
    }

    /// <summary>
    /// POST to /notes/folder to create a folder named name under pid; the result is typed as
    /// CreateFolderResult.
    /// </summary>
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
        /// Tree node for the parent folder, held locally rather than in Paramters.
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
            // Both keys exist from construction, so reading pid or name before assignment returns
            // this value.
            pid = "";
            name = "";
        }
    }

    /// <summary>
    /// POST to /vcode: asks for a verification code sent to phone; t names what it is for.
    /// </summary>
    class VerifyCodeItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string phone
        {
            get { return Paramters["phone"]; }
            set { Paramters["phone"] = value; }
        }

        public string t
        {
            get { return Paramters["t"]; }
            set { Paramters["t"] = value; }
        }

        /// <param name="isAuthor">true when the user is logged in, so the access token is sent</param>
        public VerifyCodeItem(bool isAuthor)
        {
            RUrl = "/vcode";
            Method = HttpMethod.POST;
            IsAuthor = isAuthor;
        }
    }

    /// <summary>
    /// POST to /vcode/mail: asks for a verification code sent to email.
    /// </summary>
    class VerifyCodeMailItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string email
        {
            get { return Paramters["email"]; }
            set { Paramters["email"] = value; }
        }

        public string t
        {
            get { return Paramters["t"]; }
            set { Paramters["t"] = value; }
        }

        public VerifyCodeMailItem()
        {
            RUrl = "/vcode/mail";
            Method = HttpMethod.POST;
            IsAuthor = false;
        }
    }
}
