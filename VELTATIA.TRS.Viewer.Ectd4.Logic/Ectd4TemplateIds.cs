/*
 * Loads code lists from per-region XML template folders into an in-memory cache and answers
 * lookups of descriptions, sort orders and extra column values by code system and code.
 * LoadTemplate fills the cache, keyed first by template and region folder and then by each
 * template's CanonicalVersionUri, which the lookups take as their codeSystem argument. The lookups
 * scan the region entries in the cache's enumeration order, and most stop at the first region that
 * holds the code; misses fall back to the code itself or an empty result. The cache is static, so
 * it is shared by the singleton and any other instance, and lookups find nothing until
 * LoadTemplate has filled it.
 */
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    public class Ectd4TemplateIds
    {
        /// <summary>
        /// Metadata column names left out of the ": ..." suffix that GetTemplateDescriptionList
        /// builds when getMetadatas is true.
        /// </summary>
        private List<string> _ignoreTemplateMetadatas = new List<string> { "remark", "remarks", "E3Reference", "status", "operation", "previousCode", "currentCode", "lastVersion", "revisionHistory" };

        private static readonly Lazy<Ectd4TemplateIds> _lazy = new Lazy<Ectd4TemplateIds>(() => new Ectd4TemplateIds());

        /// <summary>
        /// "templateName_regionFolder" → (CanonicalVersionUri → template). Because it is static,
        /// every instance reads and writes this same dictionary.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Ectd4TemplateItem>> _templateIds = new Dictionary<string, Dictionary<string, Ectd4TemplateItem>>();

        public static Ectd4TemplateIds GetInstance()
        {
            return _lazy.Value;
        }

        public Dictionary<string, Dictionary<string, Ectd4TemplateItem>> TemplateIds => _templateIds;

        public Ectd4TemplateIds()
        {
        }

        /// <summary>
        /// Traces: "description-en" splits into ["description", "en"] and gives "en". "description
        /// Japan" becomes "Japan" after Replace and Trim and gives "jp". A bare "description"
        /// leaves "", which is not in cols, so it gives "en". After a hyphen only the first two
        /// characters are kept, case unchanged, so "description-English" gives "En".
        /// </summary>
        private string GetDescriptionLanguageCode(string desription)
        {
            var cols = new Dictionary<string, string>()
            {
                { "English","en"},
                { "Japan", "jp"},
            };
            var arr = desription.Split('-');
            if (arr.Length > 1)
                return arr[1].Substring(0, 2);
            else
            {
                var key = desription.Replace("description", "").Trim();
                if (cols.ContainsKey(key))
                    return cols[key];
                else
                    return "en";
            }
        }

        public void LoadTemplate(string templateName)
        {
            // Expects Ectd4ConfigsPath\templateName to hold one folder per region, each containing
            // *.xml templates.
            var regions = Directory.GetDirectories(TemplatePath.Ectd4ConfigsPath + "\\" + templateName);
            foreach (var region in regions)
            {
                var regionCode = Path.GetFileName(region);
                var regionName = templateName + "_" + Path.GetFileName(region);
                // A key that is already present ends the whole call, not just this folder, so the
                // remaining region folders are not visited. This also means a second LoadTemplate
                // with the same name does not reload.
                if (TemplateIds.ContainsKey(regionName))
                    return;
                var regionTemplateItems = new Dictionary<string, Ectd4TemplateItem>();
                // The region entry is added before any file is read, so a folder with no XML files
                // still gets an empty entry.
                TemplateIds.Add(regionName, regionTemplateItems);
                var templates = Directory.GetFiles(region, "*.xml");
                if (templates == null || templates.Length == 0) continue;
                foreach (var te in templates)
                {
                    XDocument xDoc = XDocument.Load(te);
                    var templateItem = new Ectd4TemplateItem { SimpleCodeList = new Dictionary<string, Ectd4SimpleCodeItem>() };

                    var identification = xDoc.Root.Element("Identification");
                    if (identification == null) continue;
                    templateItem.ShortName = identification.Element("ShortName")?.Value;
                    templateItem.LongName = identification.Element("LongName")?.Value;
                    templateItem.TermName = identification.Element("TermName")?.Value;
                    templateItem.CanonicalVersionUri = identification.Element("CanonicalVersionUri")?.Value;
                    // For example, in region folder "abc" the key becomes "n/aabc".
                    if (templateItem.CanonicalVersionUri == "n/a")
                    {
                        templateItem.CanonicalVersionUri += regionCode; //because canonical version uri isn't unique when it equals to n/a
                    }
                    // The URI is the key, so a template without CanonicalVersionUri gives a null
                    // key, which Dictionary rejects with an exception. When two files in one
                    // folder share a URI, the first file's item and names are kept, and the second
                    // file's rows are merged into it, replacing any repeated codes.
                    if (!regionTemplateItems.ContainsKey(templateItem.CanonicalVersionUri))
                        regionTemplateItems[templateItem.CanonicalVersionUri] = templateItem;
                    else
                        templateItem = regionTemplateItems[templateItem.CanonicalVersionUri];

                    var simpleCodeList = xDoc.Root.Element("SimpleCodeList");
                    if (simpleCodeList == null) continue;
                    foreach (var col in simpleCodeList.Elements())
                    {
                        // Only Row children count, matched case-insensitively; any other child
                        // element is ignored.
                        if (string.Compare(col.Name.LocalName, "Row", true) != 0)
                            continue;
                        var codeItem = new Ectd4SimpleCodeItem
                        {
                            Metadatas = new Dictionary<string, string>(),
                            Description = new Dictionary<string, string>(),
                            SortOrder = 0,
                        };
                        // Each child is one cell: its ColumnRef attribute names the column and its
                        // SimpleValue child holds the text. Cells missing either one, or with
                        // empty text, are dropped.
                        foreach (var el in col.Elements())
                        {
                            var key = el.Attribute("ColumnRef")?.Value;
                            var value = el.Element("SimpleValue")?.Value;
                            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                                continue;
                            // Routing: "code" in any case sets Code; names starting with
                            // "description" (case-sensitive) go to Description by language;
                            // exactly "sortOrder" is parsed; every other column is kept as
                            // metadata.
                            if (string.Compare(key, "code", true) == 0)
                                codeItem.Code = value;
                            else if (key.StartsWith("description"))
                            {
                                var desLangCode = GetDescriptionLanguageCode(key);
                                codeItem.Description[desLangCode] = value;
                            }
                            else if (key.Equals("sortOrder"))
                            {
                                double sortOrder = 0;
                                // TryParse uses the current culture and leaves 0 on failure, so an
                                // unparsable sort order reads as 0.
                                double.TryParse(value, out sortOrder);
                                codeItem.SortOrder = sortOrder;
                            }
                            else
                            {
                                // Add throws if a row repeats a metadata column name.
                                codeItem.Metadatas.Add(key, value);
                            }
                        }
                        // Rows without a code are discarded, and a later row with the same code
                        // overwrites the earlier one.
                        if (!string.IsNullOrEmpty(codeItem.Code))
                            templateItem.SimpleCodeList[codeItem.Code] = codeItem;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one DescriptionTitle for each language of the first matching code, in the
        /// Description dictionary's order. When no code matches, it returns a single entry whose
        /// Description is the raw code and whose Code is langCode, which is the only use of
        /// langCode.
        /// </summary>
        public virtual List<Entity.DescriptionTitle> GetTemplateDescriptionList(string codeSystem, string code, string langCode = "en", bool getMetadatas = false)
        {
            if (string.IsNullOrEmpty(codeSystem))
                return new List<Entity.DescriptionTitle>();
            Ectd4SimpleCodeItem simpleCodeItem = null;
            // simpleCodeItem is declared outside the loop. A region without codeSystem leaves it
            // untouched, and TryGetValue sets it to null on a miss, so it stays null until the
            // first hit.
            foreach (var entry in TemplateIds.Values)
            {
                if (entry.ContainsKey(codeSystem))
                    entry[codeSystem]?.SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                {
                    string metadatas = string.Empty;
                    // With Metadatas {status: X, colour: red, size: L}, status is ignored and the
                    // suffix becomes ": red, L". Description gets this suffix after
                    // sentence-casing, and Value trims it to "red, L".
                    if (getMetadatas && simpleCodeItem.Metadatas != null && simpleCodeItem.Metadatas.Where(x => !_ignoreTemplateMetadatas.Contains(x.Key)).Count() > 0)
                    {
                        metadatas = ": " + string.Join(", ", simpleCodeItem.Metadatas.Where(x => !_ignoreTemplateMetadatas.Contains(x.Key)).Select(y => y.Value)).TrimStart(',', ' ');
                    }
                    var shortName = entry[codeSystem].ShortName;
                    return simpleCodeItem.Description.Select<KeyValuePair<string, string>, Entity.DescriptionTitle>(des => new Entity.DescriptionTitle
                    {
                        Code = des.Key,
                        Description = des.Value.ToSentenceCase() + metadatas,
                        Value = metadatas?.Trim(':').Trim(),
                        Order = (int)simpleCodeItem.SortOrder,
                        ShortName = shortName,
                    }).ToList();
                }
            }
            return new List<Entity.DescriptionTitle>
            {
                new Entity.DescriptionTitle
                {
                    Code = langCode,
                    Description = code,
                    KeywordDefinitionCodeSystem = codeSystem
                }
            };
        }

        /// <summary>
        /// Formats "LongName: description" for the first region holding the code, preferring
        /// langCode and otherwise using the "en" description. It returns the code itself when no
        /// region has the code, and an empty string when codeSystem is empty.
        /// </summary>
        public string GetTemplateDescriptionListWithType(string codeSystem, string code, string langCode = "en")
        {
            if (string.IsNullOrEmpty(codeSystem))
                return string.Empty;
            Ectd4SimpleCodeItem simpleCodeItem = null;
            foreach (var entry in TemplateIds.Values)
            {
                if (entry.ContainsKey(codeSystem)) entry[codeSystem].SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                {
                    if (simpleCodeItem.Description.ContainsKey(langCode))
                        return entry[codeSystem].LongName + ": " + simpleCodeItem.Description[langCode];
                    return entry[codeSystem].LongName + ": " + simpleCodeItem.Description["en"];
                }
            }
            return code;
        }

        /// <summary>
        /// Same lookup as GetTemplateDescriptionListWithType but without the LongName prefix;
        /// toSentenceCase applies ToSentenceCase to the chosen text.
        /// </summary>
        public virtual string GetTemplateDescription(string codeSystem, string code, string langCode = "en", bool toSentenceCase = false)
        {
            if (string.IsNullOrEmpty(codeSystem))
                return string.Empty;
            Ectd4SimpleCodeItem simpleCodeItem = null;
            foreach (var entry in TemplateIds.Values)
            {
                if (entry.ContainsKey(codeSystem))
                    entry[codeSystem]?.SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                {
                    var ret = simpleCodeItem.Description.ContainsKey(langCode) ? simpleCodeItem.Description[langCode] : simpleCodeItem.Description["en"];
                    if (toSentenceCase)
                        ret = ret.ToSentenceCase();
                    return ret;
                }
            }
            return code;
        }

        /// <summary>
        /// Unlike the single-result lookups, this continues through every region and collects
        /// descriptions from each region holding the code, so the same text can appear more than
        /// once. For code "C" with descriptions "a" and "b", combine mode gives ["C (a)", "C (b)"].
        /// </summary>
        public virtual List<string> GetTemplateDescriptions(string codeSystem, string code, bool combineDescriptionWithCode = false)
        {
            var descriptions = new List<string>();
            if (string.IsNullOrEmpty(codeSystem))
                return descriptions;
            foreach (var entry in TemplateIds.Values)
            {
                Ectd4SimpleCodeItem simpleCodeItem = null;
                if (entry.ContainsKey(codeSystem))
                    entry[codeSystem]?.SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                {
                    if (combineDescriptionWithCode == true)
                    {
                        foreach (var descValue in simpleCodeItem.Description.Values)
                        {
                            descriptions.Add(code + " (" + descValue + ")");
                        }
                    }
                    else
                    {
                        descriptions.AddRange(simpleCodeItem.Description.Values.ToList());
                    }
                }
            }
            return descriptions;
        }

        /// <summary>
        /// Returns language code → description, and yields {"en": code} when no region has the
        /// code.
        /// </summary>
        public Dictionary<string, string> GetTemplateDescriptionWithLangCode(string codeSystem, string code, bool combineDescriptionWithCode = false)
        {
            var targetDescriptions = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(codeSystem))
                return targetDescriptions;
            foreach (var entry in TemplateIds.Values)
            {
                Ectd4SimpleCodeItem simpleCodeItem = null;
                if (entry.ContainsKey(codeSystem))
                    entry[codeSystem]?.SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                {
                    if (combineDescriptionWithCode == true)
                    {
                        // In combine mode the first region to supply a language wins, and later
                        // regions add only languages not yet present.
                        foreach (var descKey in simpleCodeItem.Description.Keys)
                        {
                            if (targetDescriptions.ContainsKey(descKey)) continue;
                            targetDescriptions.Add(descKey, code + " (" + simpleCodeItem.Description[descKey] + ")");
                        }
                    }
                    else
                    {
                        // Otherwise each matching region replaces the whole result, so the last
                        // match wins. The result is then the item's own Description dictionary,
                        // not a copy, so changes made by the caller reach the cache.
                        targetDescriptions = simpleCodeItem.Description;
                    }
                }
            }
            if (targetDescriptions.Count == 0)
                targetDescriptions.Add("en", code);
            return targetDescriptions;
        }

        /// <summary>
        /// Returns the sort order from the first region holding the code. It is 0 when codeSystem
        /// is empty, when the code is absent, or when its sortOrder cell was missing or unparsable.
        /// </summary>
        public double GetSortOrderFromCode(string codeSystem, string code)
        {
            var emptyValue = 0;
            if (string.IsNullOrEmpty(codeSystem))
                return emptyValue;
            Ectd4SimpleCodeItem simpleCodeItem = null;
            foreach (var entry in TemplateIds.Values)
            {
                if (entry.ContainsKey(codeSystem))
                    entry[codeSystem]?.SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                    return simpleCodeItem.SortOrder;
            }
            return 0d;
        }

        /// <summary>
        /// Returns the first code whose description in langCode contains prefix, formatted as "code
        /// (description)". A null prefix matches the first code. A code without that language
        /// is skipped.
        /// </summary>
        public string GetTemplateByDescription(string codeSystem, string prefix, string langCode = "en")
        {
            var returnDescription = String.Empty;
            if (string.IsNullOrEmpty(codeSystem))
                return returnDescription;

            foreach (var entry in TemplateIds.Values)
            {
                Ectd4SimpleCodeItem simpleCodeItem = null;
                if (entry.ContainsKey(codeSystem))
                {
                    // Codes are checked in the code list's enumeration order and regions in cache
                    // order, so which code counts as first depends on those orders. Contains is an
                    // ordinal, case-sensitive test.
                    foreach (var codeName in entry[codeSystem].SimpleCodeList.Keys)
                    {
                        string descriptionValue;
                        if (!entry[codeSystem].SimpleCodeList[codeName].Description.TryGetValue(langCode, out descriptionValue))
                            continue;
                        //if description prefix has more references, it will mismatch
                        if (descriptionValue.Contains(prefix ?? ""))
                        {
                            return codeName + " (" + descriptionValue + ")";
                        }
                    }
                }
            }
            return returnDescription;
        }

        /// <summary>
        /// Returns the named metadata column's value for the code from the first region where the
        /// code has that column, passing over regions where it does not. Falls back to the code
        /// itself, or to an empty string when codeSystem or the column name is empty. Column names
        /// are those that LoadTemplate did not route to Code, Description or SortOrder.
        /// </summary>
        public string GetTemplateByMetadataName(string codeSystem, string code, string templateMetadataName, string langCode = "en")
        {
            if (string.IsNullOrEmpty(codeSystem) || string.IsNullOrEmpty(templateMetadataName))
                return string.Empty;
            foreach (var entry in TemplateIds.Values)
            {
                Ectd4SimpleCodeItem simpleCodeItem = null;
                var getTemplateMetadataValue = string.Empty;
                if (entry.ContainsKey(codeSystem))
                    entry[codeSystem]?.SimpleCodeList.TryGetValue(code, out simpleCodeItem);
                if (simpleCodeItem != null)
                {
                    if (simpleCodeItem.Metadatas.ContainsKey(templateMetadataName))
                    {
                        getTemplateMetadataValue = simpleCodeItem.Metadatas[templateMetadataName];
                        return getTemplateMetadataValue;
                    }
                }
            }
            return code;
        }
    }
}
