/*
 * Describes a PUT to /users/info carrying email, username, phone, vcode and password. Each
 * property is a view of the Paramters entry under its own name, held in the base class; setting
 * one stores or replaces that entry, and nothing here fills an entry the caller did not set.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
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
}
