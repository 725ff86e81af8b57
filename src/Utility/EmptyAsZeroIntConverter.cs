using System;
using Newtonsoft.Json;

namespace Utility
{
    /// <summary>
    /// 整數欄位：空字串或 null 讀成 0
    /// </summary>
    public sealed class EmptyAsZeroIntConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(int) || objectType == typeof(long);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var text = reader.Value?.ToString();
            long value = string.IsNullOrWhiteSpace(text) ? 0 : long.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            return objectType == typeof(int) ? (object)(int)value : value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
