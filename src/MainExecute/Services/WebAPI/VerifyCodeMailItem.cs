using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// POST to /vcode/mail: asks for a verification code sent to email.
    /// </summary>
    class VerifyCodeMailItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string email
        {
            get { return Paramters["email"]; }
            set { Paramters["email"] = value; }
        }

        public string t
        {
            get { return Paramters["t"]; }
            set { Paramters["t"] = value; }
        }

        public VerifyCodeMailItem()
        {
            RUrl = "/vcode/mail";
            Method = HttpMethod.POST;
            IsAuthor = false;
        }
    }
}
