/*
 * Shapes the JSON reply of the upgrade request. ClientVersionModel extends the shared result base,
 * holds release details read from the "data" object, and adds two upgrade flags. Fields keep the
 * server's snake_case names.
 */
using Newtonsoft.Json;
using Q.MainExecute.Models.APIResult;

namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// needs_upgrade and below_client_version have no JsonProperty attribute, so Json.NET matches
    /// them by their own property names.
    /// </summary>
    class ClientVersionModel : ResultModelBase
    {
        [JsonProperty(PropertyName = "data")]
        public ClientVersionDataModel data { get; set; }

        /// <summary>
        /// 1 when this client should be upgraded at start
        /// </summary>
        public int needs_upgrade { get; set; }

        /// <summary>
        /// Clients below this version must upgrade.
        /// </summary>
        public System.Version below_client_version { get; set; }
    }

    class ClientVersionDataModel
    {

        [JsonProperty(PropertyName = "content")]
        public string content { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string url { set; get; }

        /// <summary>
        /// version and update_at stay raw strings, and nothing here parses them.
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string version { set; get; }

        /// <summary>
        /// A long, so sizes beyond the 32-bit range still parse.
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public long size { get; set; }

        [JsonProperty(PropertyName = "update_at")]
        public string update_at { get; set; }

        [JsonProperty(PropertyName = "host")]
        public string host { get; set; }

    }
}
