/*
 * Newtonsoft converters for int members. JsonConverterFixed writes an int scaled by 10000 as its
 * decimal value and reads it back with rounding, so 15000 is written as 1.5.
 * JsonConverterPageNumber keeps pages zero-based in memory and one-based in JSON, so 0 is written
 * as 1. Convert turns a JSON null into 0, which the two converters read as 0 and -1.
 */
using Newtonsoft.Json;
using System;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public class JsonConverterFixed : JsonConverter<int>
    {
        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return FixedHelper.DoubleToFixed(Convert.ToDouble(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(FixedHelper.FixedToDouble(value));
        }
    }

    public class JsonConverterPageNumber : JsonConverter<int>
    {
        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Convert.ToInt32(reader.Value) - 1;
        }

        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(value + 1);
        }
    }
}
