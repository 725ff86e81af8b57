/*
 * A read-only Json.NET converter for int fields that accepts numbers, numeric strings and blank
 * strings. CanWrite is false, so Json.NET does not use it for serialization.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Utility
{
    /// <summary>
    /// 企劃表的整數欄：空字串視為 0，數字字串照讀；null 保留原值。
    /// </summary>
    public class EmptyAsZeroIntConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    // A JSON null keeps the existing value when Json.NET passes one, and gives 0
                    // otherwise.
                    return existingValue ?? 0;
                case JsonToken.Integer:
                case JsonToken.Float:
                    // Floats are rounded to the nearest even integer, so 2.5 becomes 2 and 3.5
                    // becomes 4, and values outside the int range throw OverflowException.
                    return Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.String:
                    // Trimming comes first, so a string of spaces counts as empty and " 12 " reads
                    // as 12.
                    string text = ((string)reader.Value).Trim();
                    if (text.Length == 0)
                        return 0;
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                        return value;
                    // Any string that is not a whole number, such as "1.5" or "abc", fails the
                    // whole deserialization.
                    throw new JsonSerializationException($"不是整數：{text}");
                default:
                    throw new JsonSerializationException($"不是整數：{reader.TokenType}");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
