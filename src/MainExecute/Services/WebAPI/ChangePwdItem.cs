/*
 * Describes a password change sent as PUT to /users/pswd; each property reads and writes the entry
 * of the base class's Paramters under its own name.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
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
}
