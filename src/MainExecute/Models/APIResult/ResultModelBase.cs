/*
 * Defines the code and msg pair shared by API result models. ResultModelBase implements the
 * interface and binds both to JSON keys, so each derived response inherits them.
 */
using Newtonsoft.Json;
using System;

namespace Q.MainExecute.Models.APIResult
{
    public interface IResultModelBase
    {
        /// <summary>
        /// 返回码
        /// </summary>
        Int64 Code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        string Msg { get; set; }
    }
    public class ResultModelBase : IResultModelBase
    {
        [JsonProperty(PropertyName = "code")]
        public Int64 Code
        {
            get;
            set;
        }
        [JsonProperty(PropertyName = "msg")]
        public string Msg
        {
            get;
            set;
        }
    }
}
