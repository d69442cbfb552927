/*
 * POSTs phone, vcode and password to /resetPwd without an access token. The constructor seeds no
 * keys, so reading a property before setting it throws.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
	internal class ResetPwdItem : HttpWebAPI_Base<ResultModelBase>
	{
		public string phone { get { return Paramters["phone"]; } set { Paramters["phone"] = value; } }

		public string vcode { get { return Paramters["vcode"]; } set { Paramters["vcode"] = value; } }

		public string password { get { return Paramters["password"]; } set { Paramters["password"] = value; } }

		public ResetPwdItem()
		{
			RUrl = "/resetPwd";
			Method = HttpMethod.POST;
			IsAuthor = false;
		}
	}
}
