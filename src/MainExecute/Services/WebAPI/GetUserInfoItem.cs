/*
 * Fetches the user profile from v7.users.info by GET. GetUserInfoItem offers a blocking
 * StartAndWait that returns the base class's RunStart result typed as UserInfoDetail. That model
 * adds a "profile" object to the shared result fields, and ProfileInfo maps its snake_case keys.
 */
using Newtonsoft.Json;
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    class GetUserInfoItem : HttpWebAPI_Base<UserInfoDetail>
    {
        public GetUserInfoItem()
        {
            Method = HttpMethod.GET;
            RUrl = "v7.users.info";
        }

        /// <summary>
        /// Runs the request synchronously and returns the parsed profile result.
        /// </summary>
        public UserInfoDetail StartAndWait()
        {
            return this.RunStart();
        }
    }

    class ProfileInfo
    {
        [JsonProperty(PropertyName = "username")]
        public string username { get; set; }

        [JsonProperty(PropertyName = "phone")]
        public string phone { get; set; }
        /// <summary>
        /// The space figures are longs, so values beyond the 32-bit range still fit.
        /// </summary>
        [JsonProperty(PropertyName = "total_space")]
        public long total_space { get; set; }
        [JsonProperty(PropertyName = "used_space")]
        public long used_space { get; set; }
        /// <summary>
        /// id and default_folder are numeric longs, unlike the string fields around them.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long id { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string email { get; set; }
        [JsonProperty(PropertyName = "default_folder")]
        public long default_folder { get; set; }
        [JsonProperty(PropertyName = "nickname")]
        public string nickname { get; set; }
    }

    class UserInfoDetail : ResultModelBase
    {
        [JsonProperty(PropertyName = "profile")]
        public ProfileInfo profile { get; set; }
    }
}
