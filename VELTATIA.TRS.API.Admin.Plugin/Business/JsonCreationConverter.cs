/*
 * Turns a JSON object into an instance of T whose concrete type is chosen at runtime: ReadJson
 * loads the token into a JObject, the derived Create builds the target from it, then the
 * serializer populates that target's properties.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        /// Create an instance of objectType, based properties in the JSON object
        protected abstract T Create(Type objectType, JObject jObject);
        /// <summary>
        /// Writing is disabled, so Json.NET serializes these types normally and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Accepts T and any type assignable to it, such as subclasses when T is a base class.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // A JSON null returns null before JObject.Load, which needs an object token.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Load JObject from stream
            var jObject = JObject.Load(reader);

            // Create target object based on JObject
            var target = Create(objectType, jObject);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
