/*
 * Maps receiver identifiers in a submission XML document to regional and ICH metadata that is read
 * from two configuration XML files. Each public lookup finds the first element whose local name is
 * "receiver", walks its descendants whose local name contains "item" in document order, and
 * returns data for the first item whose root attribute is a key in the relevant table. If no item
 * matches, it returns an empty string. Each table is read on first access through its property and
 * then cached for the lifetime of that instance.
 */
using VELTATIA.TRS.Viewer.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Ectd4.Logic
{
    public class Ectd4RegionSupport
    {
        /// <summary>
        /// Region code → [name, version, description]; null until SupportRegions is first read.
        /// </summary>
        private Dictionary<string, string[]> _supportRegions;

        /// <summary>
        /// ICH code → [value, description]; null until SupportIchs is first read.
        /// </summary>
        private Dictionary<string, string[]> _supportIchs;

        public Dictionary<string, string[]> SupportRegions
        {
            get
            {
                // A load that throws leaves the field null, because the assignment never happens,
                // so the next access tries to load the file again.
                if (_supportRegions == null) _supportRegions = GetSupportRegions();

                return _supportRegions;
            }
        }

        public Dictionary<string, string[]> SupportIchs
        {
            get
            {
                if (_supportIchs == null) _supportIchs = GetSupportIchs();

                return _supportIchs;
            }
        }

        public string GetDtdRegion(XDocument xDoc)
        {
            // Only direct children of the root are searched for receiver, and the test uses
            // LocalName so namespaces are ignored. Items are matched with Contains, so any
            // descendant at any depth whose local name includes "item" is checked.
            var receiver = xDoc.Root.Elements().FirstOrDefault(e => string.Compare(e.Name.LocalName, "receiver") == 0);
            var receiverItems = receiver.Descendants().Where(i => i.Name.LocalName.Contains("item"));
            if (receiverItems != null)
            {
                foreach (var item in receiverItems)
                {
                    var region = item.Attribute("root")?.Value;
                    if (string.IsNullOrEmpty(region))
                        continue;
                    else
                    {
                        if (SupportRegions.ContainsKey(region))
                        {
                            // Index 0 is the region's name element. For example, an item with root
                            // "R1" whose table entry is [N, V, D] yields N.
                            return SupportRegions[region][0];
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Unlike the other lookups, this one takes an element and searches that element's own
        /// direct children for receiver, not a document root's.
        /// </summary>
        public string GetRegionIdentifierName(XElement xDoc)
        {
            var receiver = xDoc.Elements().FirstOrDefault(e => string.Compare(e.Name.LocalName, "receiver") == 0);
            var receiverItems = receiver.Descendants().Where(i => i.Name.LocalName.Contains("item"));
            if (receiverItems != null)
            {
                foreach (var item in receiverItems)
                {
                    var region = item.Attribute("root")?.Value;
                    if (string.IsNullOrEmpty(region))
                        continue;
                    else
                    {
                        if (SupportRegions.ContainsKey(region))
                        {
                            // Returns the matched code itself rather than a value from the table.
                            return region;
                        }
                    }
                }
            }
            return "";
        }

        public string GetDtdVersion(XDocument xDoc)
        {
            var receiver = xDoc.Root.Elements().FirstOrDefault(e => string.Compare(e.Name.LocalName, "receiver") == 0);
            var receiverItems = receiver.Descendants().Where(i => i.Name.LocalName.Contains("item"));
            if (receiverItems != null)
            {
                foreach (var item in receiverItems)
                {
                    var region = item.Attribute("root")?.Value;
                    if (string.IsNullOrEmpty(region))
                        continue;
                    else
                    {
                        if (SupportRegions.ContainsKey(region))
                        {
                            // Index 1 is the region's version element.
                            return SupportRegions[region][1];
                        }
                    }
                }
            }
            return "";
        }

        public string GetDtdDescription(XDocument xDoc)
        {
            var receiver = xDoc.Root.Elements().FirstOrDefault(e => string.Compare(e.Name.LocalName, "receiver") == 0);
            var receiverItems = receiver.Descendants().Where(i => i.Name.LocalName.Contains("item"));
            if (receiverItems != null)
            {
                foreach (var item in receiverItems)
                {
                    var region = item.Attribute("root")?.Value;
                    if (string.IsNullOrEmpty(region))
                        continue;
                    else
                    {
                        if (SupportRegions.ContainsKey(region))
                        {
                            var valueArr = SupportRegions[region];
                            var identifierName = item.Attribute("identifierName")?.Value;
                            // With identifierName "Agency" and description "D" the result is
                            // "Agency - D". Without the attribute it is just "D", which is empty
                            // when the region had no description element.
                            var value = string.IsNullOrEmpty(identifierName) ? valueArr[2] : string.Format("{0} - {1}", identifierName, valueArr[2]);
                            return value;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Same walk as the region lookups but matched against the ICH table, so an item whose root
        /// is in both tables can serve both kinds of lookup.
        /// </summary>
        public string GetICHVersion(XDocument xDoc)
        {
            var receiver = xDoc.Root.Elements().FirstOrDefault(e => string.Compare(e.Name.LocalName, "receiver") == 0);
            var receiverItems = receiver.Descendants().Where(i => i.Name.LocalName.Contains("item"));
            if (receiverItems != null)
            {
                foreach (var item in receiverItems)
                {
                    var region = item.Attribute("root")?.Value;
                    if (string.IsNullOrEmpty(region))
                        continue;
                    else
                    {
                        if (SupportIchs.ContainsKey(region))
                        {
                            // Index 0 is the ich element's value attribute.
                            return SupportIchs[region][0];
                        }
                    }
                }
            }
            return "";
        }

        public string GetICHVersionDescription(XDocument xDoc)
        {
            var receiver = xDoc.Root.Elements().FirstOrDefault(e => string.Compare(e.Name.LocalName, "receiver") == 0);
            var receiverItems = receiver.Descendants().Where(i => i.Name.LocalName.Contains("item"));
            if (receiverItems != null)
            {
                foreach (var item in receiverItems)
                {
                    var region = item.Attribute("root")?.Value;
                    if (string.IsNullOrEmpty(region))
                        continue;
                    else
                    {
                        if (SupportIchs.ContainsKey(region))
                        {
                            var identifierName = item.Attribute("identifierName")?.Value;
                            var valueArr = SupportIchs[region];
                            // Same formatting as GetDtdDescription, using index 1, the ich
                            // element's description attribute.
                            var value = string.IsNullOrEmpty(identifierName) ? valueArr[1] : string.Format("{0} - {1}", identifierName, valueArr[1]);
                            return value;
                        }
                    }
                }
            }
            return "";
        }

        private Dictionary<string, string[]> GetSupportRegions()
        {
            // Expects a root holding region elements, each with a code attribute and name and
            // version children; description is optional. A region lacking code, name or version
            // makes the load throw.
            var region = XDocument.Load(TemplatePath.GetEctd4SupportRegionsPath);
            if (region != null)
            {
                var query = region.Root.Elements("region").Select(x =>
                {
                    var key = x.Attribute("code").Value.ToString();
                    var name = x.Element("name").Value;
                    var version = x.Element("version").Value;
                    var description = x.Element("description") != null ? x.Element("description").Value : string.Empty;
                    return new { key, value = new string[] { name, version, description } };
                });

                // ToDictionary throws if two regions share a code, so codes must be unique in the
                // file.
                return query.ToDictionary(p => p.key, p => p.value);
            }
            return new Dictionary<string, string[]>();
        }

        private Dictionary<string, string[]> GetSupportIchs()
        {
            // Same scheme for the ICH file: ich elements with required code and value attributes
            // and an optional description attribute.
            var region = XDocument.Load(TemplatePath.GetEctd4SupportIchsPath);
            if (region != null)
            {
                var query = region.Root.Elements("ich").Select(x =>
                {
                    var key = x.Attribute("code").Value.ToString();
                    var value = x.Attribute("value").Value.ToString();
                    var description = x.Attribute("description") != null ? x.Attribute("description").Value : string.Empty;
                    return new { key, value = new string[] { value, description } };
                });

                // Duplicate ich codes make ToDictionary throw.
                return query.ToDictionary(p => p.key, p => p.value);
            }
            return new Dictionary<string, string[]>();
        }
    }
}
