/*
 * Reads a JSON object into a Product whose MetaData holds one MetaDataAckInfo per top-level
 * property, checked against the name mapping given at construction. Writing is unsupported, so
 * serializing a Product with this converter registered throws NotSupportedException.
 */
using VELTATIA.TRS.Common.Integration.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Integration.Core.JsonConverters
{
    public class ProductInfoConverter : JsonConverter
    {
        private readonly Dictionary<string, string> _propertyMappings = new Dictionary<string, string>();
        public ProductInfoConverter(Dictionary<string, string> propertyMappings)
        {
            this._propertyMappings = propertyMappings;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Product).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject jsonObject = JObject.Load(reader);
            var substance = new Product();

            // Nested objects or arrays are stored as JSON text, since Value comes from the token's
            // ToString.
            foreach (var property in jsonObject.Properties())
            {
                // Unknown names are recorded with Status false and an error instead of being
                // rejected; with mapping {Name: code}, {"Name":"X","Foo":1} gives (true, code, X)
                // and (false, empty, 1).
                var isValidProperty = this._propertyMappings.ContainsKey(property.Name);
                var metadataInfo = new MetaDataAckInfo
                {
                    Status = isValidProperty,
                    Error = isValidProperty ? "" : "Invalid metadata name",
                    MappingName = isValidProperty ? this._propertyMappings[property.Name] : string.Empty,
                    Value = property.Value.ToString()
                };
                substance.MetaData.Add(metadataInfo);
            }

            return substance;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
