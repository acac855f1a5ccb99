/*
 * Turns a dossier JSON object into a DossierDetail. Plain fields are copied from the
 * identification, info, repositories and content sections. The substance, appendix, product,
 * indication and novel-excipient lists are then built either from a ready flat property or by
 * walking the content tree and matching element names against the static rule sets. Product and
 * appendix extraction read the already parsed content list through the _dossierContent field, so
 * ReadJson must reset and fill that field before ReadMetadata runs. Last, each content node
 * receives the friendly-named metadata gathered from matching ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using VELTATIA.TRS.Common.Integration.Core.Model;

// ------------------------------------------------------------------
// CONFIGURATION: Metadata Mapping Rules
// Defines WHICH elements to extract and HOW to map their metadata keys.
// ------------------------------------------------------------------
public class MetadataRule
{
    // The set of XML element names to target.
    public HashSet<string> TargetElements { get; set; }

    // The dictionary to map raw metadata keys to friendly names (e.g., "Submission Product" -> "Product")
    public Dictionary<string, string> MetadataMap { get; set; }
}

namespace VELTATIA.TRS.Common.Integration.Core.JsonConverters
{
    /// <summary>
    /// The rule sets are shared static instances. InjectParentMetadata also uses them as dictionary
    /// keys, and a HashSet key is compared by reference, not by its contents.
    /// </summary>
    public class DossierDetailConverter : JsonConverter
    {
        #region Configuration Rules

        // 1. Substance Rule
        // Targets Module 2.3.S and Module 3.2.S
        // Maps "metadata" keys to "Substance" and "Manufacturer"
        public static readonly MetadataRule SubstanceRule = new MetadataRule
        {
            TargetElements = new HashSet<string>
            {
                "m2-3-s-drug-substance", "m3-2-s-drug-substance",
                "2.3.S", "3.2.S", "3.2.s"
            },
            MetadataMap = new Dictionary<string, string>
            {
                { "metadata1", "Substance" },
                { "Submission Active Substance", "Substance" },
                { "metadata2", "Manufacturer" },
                { "Manufacturer", "Manufacturer" },
                { "Substance Metadata Folder Name", "Substance Metadata Folder Name" }
            }
        };

        // 2. Product Rule
        // Targets Module 2.3.P and Module 3.2.P
        // Maps "metadata" keys to "Product", "DosageForm", etc.
        public static readonly MetadataRule ProductRule = new MetadataRule
        {
            TargetElements = new HashSet<string>
            {
                "m2-3-p-drug-product", "m3-2-p-drug-product",
                "2.3.P", "3.2.P"
            },
            MetadataMap = new Dictionary<string, string>
            {
                { "metadata1", "Product" },
                { "Submission Product", "Product" },
                { "metadata2", "DosageForm" },
                { "Dosage Form", "DosageForm" },
                { "metadata3", "DosageStrength" },
                { "Dosage Strength", "DosageStrength" },
                { "metadata4", "Manufacturer" },
                { "Product Manufacturer", "Manufacturer" },
                { "Product Metadata Folder Name", "Product Metadata Folder Name" }
            }
        };

        // 3. Excipient Rule
        // Targets Module 3.2.P.4
        // Maps "metadata" keys to "Excipient"
        public static readonly MetadataRule ExcipientRule = new MetadataRule
        {
            TargetElements = new HashSet<string>
            {
                "m3-2-p-4-control-of-excipients",
                "3.2.P.4"
            },
            MetadataMap = new Dictionary<string, string>
            {
                { "metadata1", "Excipient" },
                { "Submission Inactive Ingredient", "Excipient" },
                { "Excipient Metadata Folder Name", "Excipient Metadata Folder Name" }
            }
        };

        // 4. Indication Rule
        // Targets Module 2.7.3 and Module 5.3.5
        // Maps "metadata" keys to "Indication"
        public static readonly MetadataRule IndicationRule = new MetadataRule
        {
            TargetElements = new HashSet<string>
            {
                "m2-7-3-summary-of-clinical-efficacy",
                "m5-3-5-reports-of-efficacy-and-safety-studies",
                "2.7.3"
            },
            MetadataMap = new Dictionary<string, string>
            {
                { "metadata1", "Indication" },
                { "Submission Indication", "Indication" },
                { "Indication Metadata Folder Name", "Indication Metadata Folder Name" }
            }
        };

        // 5. Novel Excipient Rule
        // Targets Module 3.2.A.3
        // Maps "metadata" keys to "NovelExcipient"
        public static readonly MetadataRule NovelExcipientRule = new MetadataRule
        {
            TargetElements = new HashSet<string>
            {
                "m3-2-a-3-excipients",
                "3.2.A.3"
            },
            MetadataMap = new Dictionary<string, string>
            {
                { "metadata1", "NovelExcipient" },
                { "Submission Inactive Ingredient", "NovelExcipient" }
            }
        };

        // 6. Appendix Rule
        // Targets Modules 3.2.A.1 and 3.2.A.2
        // Maps "metadata" keys to "Product", "Substance", "DosageForm", etc.
        public static readonly MetadataRule AppendixRule = new MetadataRule
        {
            TargetElements = new HashSet<string>
            {
                "m3-2-a-1-facilities-and-equipment",
                "m3-2-a-2-adventitious-agents-safety-evaluation",
                "3.2.A.1",
                "3.2.A.2"
            },
            MetadataMap = new Dictionary<string, string>
            {
                { "metadata1", "Product" },
                { "Submission Product", "Product" },
                { "metadata2", "Substance" },
                { "Submission Active Substance", "Substance" },
                { "metadata3", "DosageForm" },
                { "Dosage Form", "DosageForm" },
                { "metadata4", "DosageStrength" },
                { "Dosage Strength", "DosageStrength" },
                { "metadata5", "Manufacturer" },
                { "Manufacturer", "Manufacturer" }
            }
        };


        #endregion

        /// <summary>
        /// Passed to DeserializeObject only when a flat list property is read. The content tree and
        /// the repositories are parsed without these settings.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Parsed content list of the dossier being read. The tree-based product and appendix
        /// extraction read it instead of reparsing the JSON.
        /// </summary>
        private List<FolderDocument> _dossierContent; 

        public DossierDetailConverter(JsonSerializerSettings jsonSettings)
        {
            _jsonSettings = jsonSettings;
        }

        public override bool CanConvert(Type objectType)
        {
            // IsAssignableFrom makes the converter claim types derived from DossierDetail as well,
            // but ReadJson always builds a plain DossierDetail.
            return typeof(DossierDetail).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole object into memory so that sections can be read by name in any
            // order.
            var dossierData = JObject.Load(reader);
            var dossier = new DossierDetail();
            // Reset on every call, before any section is read. Otherwise a dossier without
            // dossierContent could be given products and appendices from a previous read.
            _dossierContent = null;
            // Read all properties efficiently
            if (dossierData["dossierIdentificationInfo"] != null)
            {
                // The section is turned back into text and parsed again, so it must be a JSON
                // object. JObject.Parse throws for an array or a plain value.
                JObject dossierIdentificationInfo = JObject.Parse(dossierData["dossierIdentificationInfo"].ToString());
                // ToObject<int?> throws when referenceIdentifier is present but is not numeric. A
                // missing key or a JSON null value leaves RecordId null.
                dossier.RecordId = dossierIdentificationInfo["referenceIdentifier"]?.ToObject<int?>();
                dossier.Type = dossierIdentificationInfo["type"]?.ToObject<string>();
            }


            if (dossierData["dossierInfo"] != null)
            {

                var dossierInfo = JObject.Parse(dossierData["dossierInfo"].ToString());
                // ToString keeps non-string values as their text, so a numeric sequenceNumber such
                // as 5 becomes "5". The ?. operator only covers a missing key.
                dossier.Name = dossierInfo["dossierName"]?.ToString();
                dossier.UID = dossierInfo["dossierUID"]?.ToString();
                dossier.SubmissionType = dossierInfo["submissionType"]?.ToString();
                dossier.ApplicationType = dossierInfo["applicationType"]?.ToString();
                dossier.ApplicationNumber = dossierInfo["applicationNumber"]?.ToString();
                dossier.SubmissionFormat = dossierInfo["dossierSubmissionFormat"]?.ToString();
                dossier.SequenceNumber = dossierInfo["sequenceNumber"]?.ToString();
                dossier.ProcedureNumber = dossierInfo["procedureNumber"]?.ToString();
            }

            if (dossierData["repositories"] != null)
            {

                // Each entry is converted on its own with default serialization. JArray.Parse
                // throws if repositories is not an array.
                var repoList = JArray.Parse(dossierData["repositories"].ToString());
                var repoArray = repoList
                    .Select(repo => repo.ToObject<DossierRepository>()).ToArray();
                dossier.Repositories = repoArray;
            }
            if (dossierData["dossierContent"] != null)
            {

                // The same list instance is stored both on the result and in _dossierContent.
                // Injection later writes InheritedMetadata into the objects the caller receives.
                var docList = JsonConvert.DeserializeObject<List<FolderDocument>>(dossierData["dossierContent"].ToString());
                dossier.DossierContent = docList;
                _dossierContent = docList; 
            }

            // A missing additionalInfo becomes an empty string. Any other value, including an
            // object, is stored as its JSON text.
            dossier.AdditionalInfo = dossierData["additionalInfo"] == null ? 
                                    string.Empty : 
                                    dossierData["additionalInfo"].ToString();


            // Must come after dossierContent is assigned, because the tree-based extraction and
            // the injection both depend on it.
            ReadMetadata(dossierData, dossier);
            return dossier;
        }

        /// <summary>
        /// Each list is null when neither its flat property nor dossierContent exists, and empty
        /// when the tree has no matching node. The appendix list is looked up under the flat name
        /// Appendix32Info.
        /// </summary>
        private void ReadMetadata(JObject dossierData, DossierDetail dossier)
        {
            // Substance (2.3.S)
            dossier.SubstanceInfo = this.ExtractEntityList<Substance>(
                dossierData,
                "substanceInfo",
                SubstanceRule.TargetElements,
                SubstanceRule.MetadataMap);

            // Appendix 32 (3.2.A.1 and 3.2.A.2)
            dossier.Appendix32Info = this.ExtractAppendix32List(
                dossierData,
                "Appendix32Info",
                AppendixRule.TargetElements);

            // Product (2.3.P)
            dossier.ProductInfo = this.ExtractProductList(
                dossierData,
                "productInfo",
                ProductRule.TargetElements,
                ProductRule.MetadataMap,
                ExcipientRule.TargetElements,
                ExcipientRule.MetadataMap);

            // Indication (2.7.3)
            dossier.IndicationInfo = this.ExtractEntityList<Indication>(
                dossierData,
                "indicationInfo",
                IndicationRule.TargetElements,
                IndicationRule.MetadataMap);

            // Novel Excipient (3.2.A.3)
            dossier.NovelExcipientInfo = this.ExtractEntityList<NovelExcipient>(
                dossierData,
                "excipientsInfo",
                NovelExcipientRule.TargetElements,
                NovelExcipientRule.MetadataMap);

            // ------------------------------------------------
            // Inject Metadata (Parent to Child Propagation)
            // ------------------------------------------------
            if (dossier.DossierContent == null)
            {
                // Without content there are no nodes to annotate, so the parent-to-child
                // propagation is skipped.
                return;
            }

            if (dossier.DossierContent != null)
            {
                // Lookup scans these entries in insertion order and takes the first set that
                // contains the element. At present no element appears in two sets.
                var elementMappings = new Dictionary<HashSet<string>, Dictionary<string, string>>
                {
                    { SubstanceRule.TargetElements, SubstanceRule.MetadataMap },
                    { ProductRule.TargetElements, ProductRule.MetadataMap },
                    { AppendixRule.TargetElements, AppendixRule.MetadataMap },
                    { IndicationRule.TargetElements, IndicationRule.MetadataMap },
                    { ExcipientRule.TargetElements, ExcipientRule.MetadataMap },
                    { NovelExcipientRule.TargetElements, NovelExcipientRule.MetadataMap },
                };

                // For example, children of a drug-substance node inherit its Substance and
                // Manufacturer values.
                InjectParentMetadata(dossier.DossierContent, elementMappings);
            }
        }

        /// <summary>
        /// A flat list takes precedence and is deserialized with _jsonSettings. Otherwise the list
        /// is built from the parsed tree. The result is null only when neither source is present.
        /// </summary>
        private List<Appendix32> ExtractAppendix32List(JObject dossierData, string flatPropertyName, HashSet<string> targetElements)
        {
            // 1. Check Flattened Format
            if (dossierData[flatPropertyName] != null)
            {
                return JsonConvert.DeserializeObject<List<Appendix32>>(dossierData[flatPropertyName].ToString(), _jsonSettings);
            }


            // 2. Check Tree Format
            if (_dossierContent != null)
            {
                return ExtractAppendix32FromTree(_dossierContent, targetElements);
            }


            return null;
        }

        /// <summary>
        /// Depth-first walk that adds a node before visiting its descendants. Results therefore
        /// follow document order, and a matching node nested inside another matching node is added
        /// as well.
        /// </summary>
        private List<Appendix32> ExtractAppendix32FromTree(
            List<FolderDocument> documents,
            HashSet<string> targetElements)
        {
            var result = new List<Appendix32>();

            void Traverse(IList<FolderDocument> docs)
            {
                if (docs == null) return;

                foreach (var doc in docs)
                {
                    // 1. Valid Check: Use the config
                    if (doc.MetaData != null &&
                        doc.MetaData.Count > 0 &&
                        targetElements.Contains(doc.Element))
                    {
                        // Reached only for listed elements that carry at least one metadata entry.
                        // Nodes that do not match still have their children walked below.
                        var entity = new Appendix32
                        {
                            Element = doc.Element,
                            Status = true,
                            Error = ""
                        };

                        // The map is chosen by the number of metadata entries, not by the element:
                        // five entries use the appendix map, four the product map, and three or
                        // fewer the substance map.
                        var mapping = GetMappingForAppendix32(doc.MetaData.Count);

                        // 2. Map Metadata using Config
                        foreach (string key in doc.MetaData.Keys)
                        {

                            // Exact, case-sensitive lookup. A key missing from the chosen map
                            // keeps its raw name, so with four entries metadata3 maps to
                            // DosageStrength but an unmapped key stays as written.
                            var friendlyName = mapping.ContainsKey(key) ? mapping[key] : key;

                            entity.MetaData.Add(new MetaDataAckInfo
                            {
                                Name = key,
                                MappingName = friendlyName,
                                Value = doc.MetaData[key],
                                Status = true
                            });
                        }
                        result.Add(entity);
                    }

                    // 3. Recurse
                    Traverse(doc.FolderDocumentContent);
                }
            }

            Traverse(documents);
            return result;
        }

        /// <summary>
        /// Counts of six or more get a new empty map, so every key keeps its raw name. Both callers
        /// only pass counts above zero.
        /// </summary>
        private Dictionary<string, string> GetMappingForAppendix32(int metadataCount)
        {
            switch (metadataCount)
            {
                case int count when count <= 3:
                    // Returns the shared static dictionary itself. The injection caller wraps it
                    // in a new dictionary before using it.
                    return SubstanceRule.MetadataMap;

                case 4:
                    return ProductRule.MetadataMap;

                case 5:
                    return AppendixRule.MetadataMap;

                default:
                    return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Traverses the document tree and injects the metadata from parent documents into child documents.
        /// </summary>
        private void InjectParentMetadata(
            List<FolderDocument> documents,
            Dictionary<HashSet<string>, Dictionary<string, string>> elementMappings 
        )
        {
            // cumulativeMetadata holds the friendly-named values merged from every matching
            // ancestor. It is null above the first match and is what each child receives.
            void Traverse(
                IList<FolderDocument> docs,
                (System.Collections.Specialized.StringDictionary Metadata, Dictionary<string, string> Mapping) parentContext,
                 System.Collections.Specialized.StringDictionary cumulativeMetadata)
            {
                if (docs == null) return;

                foreach (var doc in docs)
                {
                    // Taken fresh for each sibling, so a match in one sibling does not carry over
                    // to the next. Every sibling starts from the parent's values.
                    var currentContext = parentContext;
                    var currentCumulativeMetadata = cumulativeMetadata;

                    // Check if this document matches any configured element rule
                    if (doc.MetaData != null && doc.MetaData.Count > 0 && !string.IsNullOrEmpty(doc.Element))
                    {
                        // Find the rule that matches this document's element
                        var rule = elementMappings.FirstOrDefault(r =>
                            r.Key.Contains(doc.Element));
                         // If found, update context
                        if (rule.Key != null)
                        {
                            // Rebuilt with a case-insensitive comparer so that a raw key such as
                            // METADATA1 still matches metadata1.
                            var keyDictionary = new Dictionary<string, string>(
                                rule.Value,
                                StringComparer.OrdinalIgnoreCase);

                            // For appendix elements the map is chosen from the metadata count, the
                            // same way as in tree extraction, instead of using the rule's own map.
                            if (rule.Key.Contains("m3-2-a-1-facilities-and-equipment") || rule.Key.Contains("m3-2-a-2-adventitious-agents-safety-evaluation"))
                            {
                                keyDictionary = new Dictionary<string, string>(
                                            GetMappingForAppendix32(doc.MetaData.Count),
                                            StringComparer.OrdinalIgnoreCase);
                            }

                            currentContext = (doc.MetaData, keyDictionary);

                            // Create NEW cumulative metadata by copying existing and adding new
                            var newCumulativeMetadata = new System.Collections.Specialized.StringDictionary();
                            // Ancestor values are copied first, so a deeper match only overwrites
                            // the names it maps itself. A product node below a substance node
                            // therefore passes on both Substance and Product.
                            if (cumulativeMetadata != null)
                            {
                                foreach (string key in cumulativeMetadata.Keys)
                                {
                                    newCumulativeMetadata[key] = cumulativeMetadata[key];
                                }
                            }

                            // Add current document metadata
                            foreach (string key in doc.MetaData.Keys)
                            {
                                // Only keys the map knows are inherited, and unmapped raw keys are
                                // dropped. metadata1 and Submission Product both map to Product,
                                // so whichever comes later in enumeration order overwrites the
                                // other.
                                if (keyDictionary.ContainsKey(key))
                                {
                                    newCumulativeMetadata[keyDictionary[key]] = doc.MetaData[key];
                                }
                            }
                            currentCumulativeMetadata = newCumulativeMetadata;
                        }
                    }

                    // Always update/inherit metadata (inherited + current)
                    doc.InheritedMetadata.Clear();
                    // When the node matched, its own mapped values are included as well as its
                    // ancestors'. A node with no matching ancestor stays empty after the Clear
                    // above.
                    if (currentCumulativeMetadata != null)
                    {
                        // StringDictionary compares keys case-insensitively and returns them in
                        // lower case, so DosageForm comes out here as dosageform.
                        foreach (string key in currentCumulativeMetadata.Keys)
                        {
                            doc.InheritedMetadata[key] = currentCumulativeMetadata[key];
                        }
                    }

                    // Recurse into children
                    Traverse(doc.FolderDocumentContent, currentContext, currentCumulativeMetadata);
                }
            }

            // Start the traversal with empty context
            Traverse(documents, (null, null), null);
        }

        // Generic extraction method that handles two JSON formats:
        // 1. Flattened Format: Uses the flatPropertyName (e.g., "productInfo")
        // 2. Tree Format: Uses the dossierContent and search rules (Module configuration)
        private List<T> ExtractEntityList<T>(
             JObject dossierData,
             string flatPropertyName,
             HashSet<string> targetElements,
             Dictionary<string, string> metadataMapping)
             where T : MetaDataGroupAckInfo, new()

        {
            // 1. Check Flattened Format
            if (dossierData[flatPropertyName] != null)
            {
                return JsonConvert.DeserializeObject<List<T>>(dossierData[flatPropertyName].ToString(), _jsonSettings);
            }

            // 2. Check Tree Format
            if (dossierData["dossierContent"] != null)
            {
                // Matches any JSON object at any depth whose element string is in the set, even
                // one without metadata. The FolderDocument-based walks, by contrast, require at
                // least one metadata entry.
                Func<JObject, bool> rule = (obj) =>
                {
                    var element = obj["element"]?.Value<string>();
                    return element != null && targetElements.Contains(element);
                };

                // Walks the raw JSON token, not the parsed list. The property names element,
                // metaData and folderDocumentContent are read case-sensitively, and each property
                // of each metaData object becomes one entry mapped by exact key.
                var extractedResults = DossierExtractor.ExtractEntitiesFromToken<T>(
                    dossierData["dossierContent"],
                    rule,
                    metadataKeyMapping: metadataMapping);

                // Keeps only the entities and discards the raw child arrays collected with them.
                return extractedResults.Select(r => r.Entity).ToList();
            }

            return null;
        }

        /// <summary>
        /// False tells Json.NET not to call WriteJson, so a DossierDetail is written with default
        /// serialization.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// Same precedence as the appendix list: the flat property first, then the parsed tree, and
        /// otherwise null.
        /// </summary>
        private List<Product> ExtractProductList(
            JObject dossierData,
            string flatPropertyName,
            HashSet<string> productTargetElements,
            Dictionary<string, string> productMetadataMapping,
            HashSet<string> excipientTargetElements,
            Dictionary<string, string> excipientMetadataMapping)
        {
            if (dossierData[flatPropertyName] != null)
            {
                return JsonConvert.DeserializeObject<List<Product>>(dossierData[flatPropertyName].ToString(), _jsonSettings);
            }
            if (_dossierContent != null)
            {
                return ExtractProductsFromTree(
                    _dossierContent,
                    productTargetElements,
                    productMetadataMapping,
                    excipientTargetElements,
                    excipientMetadataMapping);
            }
            return null;
        }

        /// <summary>
        /// Custom logic to extract complex nested Products and their Excipients from the tree.
        /// </summary>
        private List<Product> ExtractProductsFromTree(
            List<FolderDocument> documents,
            HashSet<string> productTargetElements,
            Dictionary<string, string> productMetadataMapping,
            HashSet<string> excipientTargetElements,
            Dictionary<string, string> excipientMetadataMapping)
        {
            var products = new List<Product>();

            // currentProduct is the nearest product ancestor. Excipients are attached to it, so an
            // excipient node with no product above it is not collected.
            void Traverse(IList<FolderDocument> docs, Product currentProduct = null)
            {
                if (docs == null) return;

                foreach (var doc in docs)
                {
                    // A nested product becomes the owner for its own subtree, but it is added to
                    // the top-level list rather than inside the outer product.
                    bool isProduct = doc.MetaData != null &&
                                     doc.MetaData.Count > 0 &&
                                     productTargetElements.Contains(doc.Element);

                    if (isProduct)
                    {
                        var entity = new Product
                        {
                            Element = doc.Element,
                            Status = true,
                            Error = ""
                        };

                        foreach (string key in doc.MetaData.Keys)
                        {
                            // Keys are compared after normalization, so Dosage_Form, dosage-form
                            // and Dosage Form all hit the Dosage Form entry and map to DosageForm.
                            string normalizedRawKey = Normalize(key);
                             
                            // Every map key is normalized again for each raw key, and the first
                            // match wins. A miss returns a default pair whose null Value falls
                            // back to the raw key.
                            var friendlyName = productMetadataMapping
                                .FirstOrDefault(kvp => Normalize(kvp.Key) == normalizedRawKey).Value ?? key;

                            entity.MetaData.Add(new MetaDataAckInfo
                            {
                                Name = key,
                                MappingName = friendlyName,
                                Value = doc.MetaData[key],
                                Status = true
                            });
                        }

                        // Added before its subtree is walked, so an outer product always precedes
                        // the products nested inside it.
                        products.Add(entity);

                        // Recurse with THIS product as the parent
                        Traverse(doc.FolderDocumentContent, entity);
                    }
                    else
                    {
                        // Check Excipient Logic
                        if (currentProduct != null &&
                            doc.MetaData != null &&
                            doc.MetaData.Count > 0 &&
                             excipientTargetElements.Contains(doc.Element))
                        {
                            // Create Excipient Entity
                            var excipient = new Excipient
                            {
                                Element = doc.Element,
                                Status = true,
                                Error = ""
                            };

                            // Map Excipient Metadata
                            foreach (string key in doc.MetaData.Keys)
                            {
                                // Same normalized lookup against the excipient map, so
                                // Submission_Inactive_Ingredient maps to Excipient.
                                string normalizedRawKey = Normalize(key);
                             
                                var friendlyName = excipientMetadataMapping
                                    .FirstOrDefault(kvp => Normalize(kvp.Key) == normalizedRawKey).Value ?? key;

                                excipient.MetaData.Add(new MetaDataAckInfo
                                {
                                    Name = key,
                                    MappingName = friendlyName,
                                    Value = doc.MetaData[key],
                                    Status = true
                                });
                            }

                            // Add to the PARENT product's list
                            currentProduct.excipients.Add(excipient);
                        }

                        // Continue Deep Traversal
                        Traverse(doc.FolderDocumentContent, currentProduct);
                    }
                }
            }

            // The walk starts with no owning product, so excipients above the first product are
            // not collected.
            Traverse(documents);
            return products;
        }

        /// <summary>
        /// Normalizes a string (e.g., "Product_Name" or "Product-Name" to "PRODUCTNAME")
        /// so key lookups are insensitive to whitespace, underscores and hyphens.
        /// </summary>
        private static string Normalize(string value)
        {
            // A null value becomes an empty string. For example, " metadata-1 " becomes
            // "METADATA1".
            return System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, @"[\s_-]", string.Empty).ToUpperInvariant();
        }

    }
}
