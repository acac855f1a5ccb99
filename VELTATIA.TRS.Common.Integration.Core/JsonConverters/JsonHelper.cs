/*
 * Static wrappers over Json.NET's JsonConvert for turning objects, XML nodes and a JSON array of
 * string maps into and out of JSON text. Both Serialize overloads apply
 * CustomJsonContractResolver, so empty collections are omitted and known properties are ordered;
 * only the one-argument overload also drops nulls. Deserialization uses Json.NET defaults unless
 * settings are passed in.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Linq;
using VELTATIA.TRS.Common.Integration.Core.JsonContractResolver;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.Integration.Core.JsonConverters
{
    public class JsonHelper
    {
        /// <summary>
        /// Serialize object
        /// </summary>
        /// <param name="indent">Indent the json</param>
        public static string Serialize(object obj, bool indent = true)
        {
            // A call with one argument binds to Serialize(object), so this overload runs only when
            // indent is passed explicitly; it keeps null values.
            return JsonConvert.SerializeObject(obj, indent
                ? Formatting.Indented
                : Formatting.None, new JsonSerializerSettings
                {
                    ContractResolver = new CustomJsonContractResolver()
                });
        }

        public static string Serialize(object obj)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = new CustomJsonContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented
            };

            return JsonConvert.SerializeObject(obj, settings);
        }

        
        /// <summary>
        /// Deserialize Json
        /// </summary>
        /// <typeparam name="T">The type of obj</typeparam>
        public static T Deserialize<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }


        public static T Deserialize<T>(string jsonString, JsonSerializerSettings jsonSettings)
        {
            return JsonConvert.DeserializeObject<T>(jsonString, jsonSettings);
        }

        /// <summary>
        /// Deserialize XNode
        /// </summary>
        /// <param name="rootElementName">XTree name</param>
        public static XNode DeserializeXNode(string jsonString, string rootElementName = null)
        {
            // Without a root name, the JSON object must have exactly one top-level property, which
            // becomes the root element.
            if (string.IsNullOrEmpty(rootElementName))
                return JsonConvert.DeserializeXNode(jsonString);
            return JsonConvert.DeserializeXNode(jsonString, rootElementName);
        }

        /// <summary>
        /// Serialize XNode
        /// </summary>
        /// <param name="indent">Indent the json</param>
        public static string SerializeXNode(XNode xnode, bool indent = true)
        {
            return JsonConvert.SerializeXNode(xnode, indent
                    ? Formatting.Indented
                    : Formatting.None);
        }

        public static StringDictionary JsonArrayToDictionary(string rawJson)
        {
            var rst = new StringDictionary();

            // Expects an array of flat objects with string values, e.g. [{"a":"1"},{"b":"2"}]
            // gives a=1 and b=2; JSON null gives an empty result.
            var dicts = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(rawJson);
            if (dicts != null)
            {
                foreach (var dict in dicts)
                {
                    foreach (var kvp in dict)
                    {
                        // StringDictionary lowercases keys and Add throws ArgumentException on a
                        // duplicate, so a key repeated in any object, even in different case,
                        // throws.
                        rst.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return rst;
        }
    }

}
