/*
 * Data models for QQ sign-in: QQCallBack takes the ids from the token lookup, and QQUser takes the
 * profile, with its result code and message read from the ret and msg fields.
 */
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Views.Wnds
{
    /// <summary>
    /// QQ回调对象
    /// </summary>
    public class QQCallBack
    {
        public string client_id { get; set; }

        public string openid { get; set; }

        public string unionid { get; set; }
    }

    public class QQUser:IResultModelBase
    {

        /// <summary>
        /// GetQQUserInfo treats 0 as success and any other value as failure.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ret")]
        public long Code { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "msg")]
        public string Msg { get; set; }

        public string is_lost { get; set; }

        public string nickname { get; set; }

        public string gender { get; set; }

        public string province { get; set; }


        public string city { get; set; }


        public string year { get; set; }

        public string figureurl{ get; set; }

        public string figureurl_2 { get; set; }

        public string figureurl_qq_2 { get; set; }

        public string OpenId { get; set; }

        public string UnionId { get; set; }

    }
}
