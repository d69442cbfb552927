/*
 * Sends the account and password to /login without an access token; the constructor seeds both
 * keys so the getters can be read before assignment.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
	internal class LoginItem : HttpWebAPI_Base<LoginResultModel>
	{
		public string username { get { return Paramters["account"]; } set { Paramters["account"] = value; } }

		public string password { get { return Paramters["password"]; } set { Paramters["password"] = value; } }

		public LoginItem()
		{
			RUrl = "/login";
			username = "";
			password = "";
			IsAuthor = false;
		}
	}
}
