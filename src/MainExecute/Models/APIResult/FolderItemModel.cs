/*
 * Describes one folder record read from an API response through Json.NET: its note count,
 * sub-folder count, identifier, timestamps and a default flag. Most properties are bound to
 * explicit JSON keys, but name and is_deault carry no attribute and so bind by their own property
 * names.
 */
using Newtonsoft.Json;
using System;

namespace Q.MainExecute.Models.APIResult
{
    internal class FolderItemModel
    {
        [JsonProperty(PropertyName = "count")]
        public uint count
        {
            get;
            set;
        }
        /// <summary>
        /// Without JsonProperty, Json.NET matches this property to a JSON key equal to its name,
        /// ignoring case.
        /// </summary>
        public string name
        {
            get;
            set;
        }
        /// <summary>
        /// Is default folder.
        /// </summary>
        public bool is_deault
        {
            get;
            set;
        }
        /// <summary>
        /// total number of sub-folders
        /// </summary>
        [JsonProperty(PropertyName = "folder_count")]
        public uint folder_count
        {
            get;
            set;
        }
        /// <summary>
        /// primary key
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Int64 id
        {
            get;
            set;
        }
        /// <summary>
        /// creation time
        /// </summary>
        [JsonProperty(PropertyName = "create_at")]
        public DateTime create_at
        {
            get;
            set;
        }
        /// <summary>
        /// latest update time
        /// </summary>
        [JsonProperty(PropertyName = "update_at")]
        public DateTime update_at
        {
            get;
            set;
        }
    }
}
