/*
 * Builds a paged GET request to v8.notes.getTagList for the notes of one tag. Each property reads
 * and writes the inherited Paramters collection under its own name, so renaming a property changes
 * the key its value is stored under.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    class GetTagListItem : HttpWebAPI_Base<TagListItemModel>
    {
        public string sortord { get { return Paramters[nameof(sortord)];} set { Paramters[nameof(sortord)] = value; } }
        public string tag_id { get { return Paramters[nameof(tag_id)]; } set { Paramters[nameof(tag_id)] = value; } }
        public string pagesize { get { return Paramters[nameof(pagesize)]; } set { Paramters[nameof(pagesize)] = value; } }
        public string pagenum { get { return Paramters[nameof(pagenum)]; } set { Paramters[nameof(pagenum)] = value; } }
        /// <summary>
        /// Defaults are descending order, 50 items per page and page 1; tag_id is left for the
        /// caller.
        /// </summary>
        public GetTagListItem()
        {
            this.RUrl = "v8.notes.getTagList";
            this.Method = HttpMethod.GET;
            this.sortord = "desc";
            this.pagesize = "50";
            this.pagenum = "1";
        }
    }
}
