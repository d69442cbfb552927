/*
 * Describes a request that changes a stored note. Each string property except surmer reads and
 * writes the entry of the same name in the inherited Paramters collection, and the constructor
 * sets the relative address and the PUT method. The result is typed as ResultModelBase.
 */
using Q.MainExecute.Models.APIResult;
using Newtonsoft.Json.Linq;

namespace Q.MainExecute.Services.WebAPI
{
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
        /// surmer is kept in its own field rather than in Paramters, so it is not one of the named
        /// entries.
        /// </summary>
        private string _surmer;
        public string surmer
        {
            get { return _surmer; }
            set { _surmer = value; }
        }

        /// <summary>
        /// Two internal flags, also held outside Paramters, that only code in the same assembly can
        /// read or set.
        /// </summary>
        internal bool isAutoSave;
        internal bool isKbSave;

        public ChangeNoteItem()
        {
            RUrl = "/notes/change_note";
            Method = HttpMethod.PUT;
        }
    }
}
