/*
 * Requests a page of trashed notes from v7.notes.trash by GET, parsed as a NoteListModel, with
 * paging values kept in Paramters.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    class GetTrashItem : HttpWebAPI_Base<NoteListModel>
    {
        public string pagesize { get { return Paramters[nameof(pagesize)]; } set { Paramters[nameof(pagesize)] = value; } }
        public string pagenum { get { return Paramters[nameof(pagenum)]; } set { Paramters[nameof(pagenum)] = value; } }
        /// <summary>
        /// Only pagesize gets a default (50); pagenum stays unset here.
        /// </summary>
        public GetTrashItem()
        {
            this.RUrl = "v7.notes.trash";
            this.pagesize = "50";
            this.Method = HttpMethod.GET;
        }
    }
}
