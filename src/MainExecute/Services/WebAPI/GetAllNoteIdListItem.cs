/*
 * Describes a parameterless GET request that lists note ids, each with its update_at time. Unlike
 * the folder model, update_at is read through DateTimeJsonConverter, so the date format it accepts
 * is set by that converter rather than by Json.NET's default parsing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using Q.MainExecute.Util;
using Q.MainExecute.Services.JsonConverter;

namespace Q.MainExecute.Services.WebAPI
{
    class GetAllNoteIdListItem : HttpWebAPI_Base<AllNoteIdsResultModel>
    {
        
        public GetAllNoteIdListItem()
        {
            
            Method = HttpMethod.GET;
            RUrl = Encrypt.Decrypt("1ndAMaD9G/oiZ8WU1zal4Q==");//notes/all
        }

    }

    class AllNoteIdsResultModel : Q.MainExecute.Models.APIResult.ResultModelBase
    {
        public List<NoteIdItemModel> note_ids { get; set; }
    }
    class NoteIdItemModel
    {
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime update_at { get; set; }
        public long id { get; set; }

        
    }
}
