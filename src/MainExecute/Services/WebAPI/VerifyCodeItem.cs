using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// POST to /vcode: asks for a verification code sent to phone; t names what it is for.
    /// </summary>
    class VerifyCodeItem : HttpWebAPI_Base<ResultModelBase>
    {
        public string phone
        {
            get { return Paramters["phone"]; }
            set { Paramters["phone"] = value; }
        }

        public string t
        {
            get { return Paramters["t"]; }
            set { Paramters["t"] = value; }
        }

        /// <param name="isAuthor">true when the user is logged in, so the access token is sent</param>
        public VerifyCodeItem(bool isAuthor)
        {
            RUrl = "/vcode";
            Method = HttpMethod.POST;
            IsAuthor = isAuthor;
        }
    }
}
