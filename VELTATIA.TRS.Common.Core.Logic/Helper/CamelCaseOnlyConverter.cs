/*
 * A Json.NET converter that accepts a JSON object only when every property name, at every depth,
 * starts with a lowercase character, and returns null otherwise. ReadJson loads the token and
 * passes scalar values straight to the target type. For other tokens it runs WalkNode, which
 * visits each property depth-first through nested objects and arrays, while a captured flag
 * records any name that fails the check. CanConvert claims every type, so the converter applies
 * wherever it is attached. Writing re-serializes the value through a JObject.
 */
using log4net;
using System;
using System.Net.Http;
using VELTATIA.TRS.Common.Utility.Helper;
using Newtonsoft.Json;
using LogManager = log4net.LogManager;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class CamelCaseOnlyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jObject = Newtonsoft.Json.Linq.JToken.Load(reader);

            // Scalars have no property names to check, so they are converted without the case
            // test.
            if (jObject is Newtonsoft.Json.Linq.JValue)
            {
                return jObject.ToObject(objectType);
            }

            bool isCamelCased = true;

            WalkNode(jObject, null, t =>
            {
                string firstChar = t.Name[0].ToString();
                // The first character is compared with its lowercase form in the current culture,
                // so digits and symbols pass. For example, {"a":[{"B":1}]} fails because of the
                // nested B.
                if (!firstChar.Equals(firstChar.ToLower(), StringComparison.CurrentCulture)) isCamelCased = false;
            });

            if (!isCamelCased)
                return null;
            return jObject.ToObject(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var o = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JToken.FromObject(value);
            o.WriteTo(writer);

        }

        /// <summary>
        /// Reports each property before recursing into its value, and passes through arrays without
        /// a callback of their own. Scalar leaves end the recursion.
        /// </summary>
        private static void WalkNode(Newtonsoft.Json.Linq.JToken node, Action<Newtonsoft.Json.Linq.JObject> objectAction = null, Action<Newtonsoft.Json.Linq.JProperty> propertyAction = null)
        {
            if (node.Type == Newtonsoft.Json.Linq.JTokenType.Object)
            {
                objectAction?.Invoke((Newtonsoft.Json.Linq.JObject)node);

                foreach (Newtonsoft.Json.Linq.JProperty child in node.Children<Newtonsoft.Json.Linq.JProperty>())
                {
                    propertyAction?.Invoke(child);
                    WalkNode(child.Value, objectAction, propertyAction);
                }
            }
            else if (node.Type == Newtonsoft.Json.Linq.JTokenType.Array)
            {
                foreach (Newtonsoft.Json.Linq.JToken child in node.Children())
                {
                    WalkNode(child, objectAction, propertyAction);
                }
            }
        }
    }
}
