/*
 * Sends phone, password and vcode to /register without an access token. The constructor seeds
 * every key with an empty string, so the getters work before assignment.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
	internal class RegisterItem : HttpWebAPI_Base<RegisterResultModel>
	{
		public string phone { get { return Paramters["phone"]; } set { Paramters["phone"] = value; } }

		public string password { get { return Paramters["password"]; } set { Paramters["password"] = value; } }

		public string vcode { get { return Paramters["vcode"]; } set { Paramters["vcode"] = value; } }

		public RegisterItem()
		{
			RUrl = "/register";
			phone = "";
			password = "";
			vcode = "";
			IsAuthor = false;
		}
	}
}
