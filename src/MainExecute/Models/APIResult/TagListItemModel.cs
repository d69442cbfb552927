/*
 * Models a tag-list response. TagListItemModel carries tags with note counts and notes reduced to
 * id and folder_id, on top of the inherited code and msg. TagModelBase holds the id and name that
 * TagItemModel extends with a count and that NoteItemModel uses for its tags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Q.MainExecute.Models.APIResult
{
    internal class TagListItemModel : ResultModelBase
    {
        [JsonProperty(PropertyName = "tags")]
        public List<TagItemModel> tags
        {
            get;
            set;
        }
        [JsonProperty(PropertyName = "notes")]
        public List<NoteItemModel_ForTag> notes
        {
            get;
            set;
        }
    }
    internal class TagModelBase
    {
        /// <summary>
        /// tag id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Int64 id
        {
            get;
            set;
        }
        /// <summary>
        /// tag name
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string name
        {
            get;
            set;
        }
    }
    /// <summary>
    /// count is a uint, so a negative value in the JSON cannot be held.
    /// </summary>
    internal class TagItemModel : TagModelBase
    {
        /// <summary>
        /// total number of notes
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public uint count
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Keeps only the two keys needed to place a note in its folder, and any other note keys in the
    /// JSON are not read.
    /// </summary>
    internal class NoteItemModel_ForTag
    {
        /// <summary>
        /// note id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public Int64 id
        {
            get;
            set;
        }
        /// <summary>
        /// folder_id
        /// </summary>
        [JsonProperty(PropertyName = "folder_id")]
        public Int64 folder_id
        {
            get;
            set;
        }
    }
}
