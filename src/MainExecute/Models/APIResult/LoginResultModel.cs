/*
 * Holds the parsed login response: user name, user id, expiry and token, alongside the code and
 * msg inherited from ResultModelBase. expire_at is kept as a raw 64-bit number rather than a
 * DateTime, so any conversion is left to the code that reads it.
 */
using Newtonsoft.Json;
using System;

namespace Q.MainExecute.Models.APIResult
{
    /// <summary>
    /// Login 返回的结果
    /// </summary>
    internal class LoginResultModel : ResultModelBase
    {
        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string username
        {
            get;
            set;
        }
        /// <summary>
        /// 用户ID
        /// </summary>
        [JsonProperty(PropertyName = "user_id")]
        public Int64 user_id
        {
            get;
            set;
        }
        /// <summary>
        /// 登录过期
        /// </summary>
        [JsonProperty(PropertyName = "expire_at")]
        public Int64 expire_at
        {
            get;
            set;
        }
        /// <summary>
        /// Read directly from the token key, and stays null when the response omits it.
        /// </summary>
        [JsonProperty(PropertyName = "token")]
        public string token
        {
            get;
            set;
        }
    }
}
