using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.Common.Integration.Core.Model;

namespace VELTATIA.TRS.Common.Integration.Core.JsonConverters
{
    /// <summary>
    /// Walks a raw JSON tree and builds one entity for each object that matchRule accepts, at any
    /// depth.
    /// </summary>
    internal class DossierExtractor
    {
        /// Parses the JSON, finds matching entities, and handles EXTRACTION-TIME metadata mapping (for tree formats).

        public static List<EntityExtract<T>> ExtractEntities<T>(
            string json,
            Func<JObject, bool> matchRule,
            Dictionary<string, string> metadataKeyMapping = null
        ) where T : MetaDataGroupAckInfo, new()
        {
            // The string must hold valid JSON, or parsing throws.
            JToken root = JToken.Parse(json);
            return ExtractEntitiesFromToken<T>(root, matchRule, metadataKeyMapping);
        }

        // Core extraction logic using an explicit token
        public static List<EntityExtract<T>> ExtractEntitiesFromToken<T>(
            JToken rootToken,
            Func<JObject, bool> matchRule,
            Dictionary<string, string> metadataKeyMapping = null
        ) where T : MetaDataGroupAckInfo, new()
        {
            var results = new List<EntityExtract<T>>();
            Traverse(rootToken);
            return results;

            void Traverse(JToken token)
            {
                // Check if the token is an object that matches the rule (e.g., has "element": "m2-3-s-drug-substance")
                if (token is JObject jobj && matchRule(jobj))
                {
                    var extractedEntity = new T
                    {
                        Element = jobj["element"]?.Value<string>() ?? "",
                        Status = true,
                        Error = ""
                    };

                    // --- CORE METADATA LOGIC ---
                    if (jobj["metaData"] is JArray metaDataArray)
                    {
                        // Only objects inside metaData are read. Each property of each object
                        // becomes one MetaDataAckInfo entry, so duplicate names across objects
                        // produce duplicate entries.
                        foreach (var metaDataObject in metaDataArray.Children<JObject>())
                        {
                            foreach (var prop in metaDataObject.Properties())
                            {
                                // Apply extraction-time mapping
                                string mappedName = prop.Name;
                                // This lookup is exact and case-sensitive, unlike the normalized
                                // matching used for products.
                                if (metadataKeyMapping != null && metadataKeyMapping.TryGetValue(prop.Name, out string targetName))
                                {
                                    mappedName = targetName;
                                }

                                // Value is the token's JSON text. For example, a nested object or
                                // array is stored as its serialized form.
                                extractedEntity.MetaData.Add(new MetaDataAckInfo
                                {
                                    Status = true,
                                    Name = prop.Name,
                                    MappingName = mappedName,
                                    Value = prop.Value.ToString(),
                                    Error = ""
                                });
                            }
                        }
                    }

                    // Retrieve FolderDocumentContent if present
                    var fdc = jobj["folderDocumentContent"] as JArray ?? new JArray();

                    // Add the entity and its children array to the list
                    results.Add(new EntityExtract<T>
                    {
                        Entity = extractedEntity,
                        FolderDocumentContent = fdc.ToList()
                    });
                }

                // Recursively travel the JSON tree
                if (token is JObject jo)
                {
                    // Recursion continues into a matched object as well, so a matching descendant
                    // produces its own separate entry after its ancestor.
                    foreach (var prop in jo.Properties()) Traverse(prop.Value);
                }
                else if (token is JArray arr)
                {
                    foreach (var item in arr) Traverse(item);
                }
            }
        }
    }

    // Helper class to hold the final entity and its raw children for the generator's recursion
    internal class EntityExtract<T> where T : MetaDataGroupAckInfo, new()
    {
        public T Entity { get; set; }
        /// <summary>
        /// This holds the raw child tokens of the matched object. It is empty when
        /// folderDocumentContent is missing or is not an array.
        /// </summary>
        public List<JToken> FolderDocumentContent { get; set; }
    }
}
