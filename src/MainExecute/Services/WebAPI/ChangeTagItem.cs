/*
 * Describes a tag-update request. Two string properties read and write entries of the inherited
 * Paramters collection under keys that Encrypt.Decrypt produces on every access. The constructor
 * fixes the route and the PUT method and sets name and tag_id to empty strings, so a caller
 * replaces both with real values.
 */
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class ChangeTagItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
    {
        public string name
        {
            get
            {
                return Paramters[Encrypt.Decrypt("2dMhJH5wG3f8cBT+y5R6kA==")];
            }
            set
            {
                Paramters[Encrypt.Decrypt("2dMhJH5wG3f8cBT+y5R6kA==")] = value;
            }
        }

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

        public ChangeTagItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3f8/GC7hWvXwQ==");//tags
            Method = HttpMethod.PUT;
            name = "";
            tag_id = "";
        }
            
    }
}
