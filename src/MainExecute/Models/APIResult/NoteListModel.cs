/*
 * Models a paged note-list response. NoteListModel adds a count, a page number and a list of
 * NoteItemModel entries to the inherited code and msg. Each NoteItemModel describes one note by
 * id, owning folder, title, summary, content digest, size, timestamps, attachment flag and tags.
 * The tags reuse TagModelBase, so only their id and name are read here.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Q.MainExecute.Models.APIResult
{
    internal class NoteListModel : ResultModelBase
    {
        /// <summary>
        /// count and pagenum are stored as sent, and nothing here checks them against the length of
        /// notes.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public Int64 count
        {
            get;
            set;
        }
        [JsonProperty(PropertyName = "pagenum")]
        public Int64 pagenum
        {
            get;
            set;
        }
        /// <summary>
        /// Stays null when the response has no notes key, while an empty JSON array gives an empty
        /// list, so the two cases differ.
        /// </summary>
        [JsonProperty(PropertyName = "notes")]
        public List<NoteItemModel> notes
        {
            get;
            set;
        }
    }
    /// <summary>
    /// create_at and update_at are parsed into DateTime by Json.NET. When a key is absent, the
    /// property keeps DateTime.MinValue, and is_attachment keeps false.
    /// </summary>
    internal class NoteItemModel
    {
        /// <summary>
        /// note summary
        /// </summary>
        [JsonProperty(PropertyName = "summary")]
        public string summary
        {
            get;
            set;
        }
        /// <summary>
        /// digest of note content
        /// </summary>
        [JsonProperty(PropertyName = "content_digest")]
        public string content_digest
        {
            get;
            set;
        }
        /// <summary>
        /// note title
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string title
        {
            get;
            set;
        }
        /// <summary>
        /// note size
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public Int64 size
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
        /// folder_id
        /// </summary>
        [JsonProperty(PropertyName = "folder_id")]
        public Int64 folder_id
        {
            get;
            set;
        }
        /// <summary>
        /// tag array
        /// </summary>
        [JsonProperty(PropertyName = "tags")]
        public List<TagModelBase> tags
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
        /// True if note has attachment
        /// </summary>
        [JsonProperty(PropertyName = "is_attachment")]
        public bool is_attachment
        {
            get;
            set;
        }
    }
}
