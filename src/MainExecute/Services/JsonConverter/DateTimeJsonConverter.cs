using System;
using System.Globalization;
using Newtonsoft.Json;
using Q.MainExecute.Services.Ex;

namespace Q.MainExecute.Services.JsonConverter
{
    /// <summary>
    /// Reads a time sent as Unix seconds, or as a date string, into the same DateTime that the
    /// default parse of a note's update_at gives.
    /// </summary>
    internal class DateTimeJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return Convert.ToInt64(reader.Value).ToDateTime();
            }
            if (reader.TokenType == JsonToken.Date)
            {
                return reader.Value;
            }
            return DateTime.Parse((string)reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToTimeStamp());
        }
    }
}
