/*
 * Describes a tag-creation request with a single name parameter, stored in Paramters under a key
 * from Encrypt.Decrypt and empty by default. It is sent by POST to the same route literal that
 * ChangeTagItem and DeleteTagItem use.
 */
using Q.MainExecute.Util;

namespace Q.MainExecute.Services.WebAPI
{
    class CreateTagItem : HttpWebAPI_Base<Q.MainExecute.Models.APIResult.ResultModelBase>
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

        public CreateTagItem()
        {
            
            RUrl = Encrypt.Decrypt("2dMhJH5wG3f8/GC7hWvXwQ==");//tags
            Method = HttpMethod.POST;
            name = "";
            
        }
            
    }
}
