/*
 * Describes a tag-deletion request: DELETE on the route shared with CreateTagItem and
 * ChangeTagItem. The tag is named only by tag_id, which uses the same Paramters key as
 * ChangeTagItem.tag_id and gets no default here.
 */
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class DeleteTagItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
    {
        public string tag_id
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3eUI4M3IDUE8A==")];//tag_id
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3eUI4M3IDUE8A==")] = value;//tag_id
            }
        }

        public DeleteTagItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3f8/GC7hWvXwQ==");//tags
            Method = HttpMethod.DELETE;
            
        }
            
    }
}
