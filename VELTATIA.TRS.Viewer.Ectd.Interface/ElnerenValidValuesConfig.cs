/*
 * Builds a case-insensitive map of file-tag definitions from a valid-values XML document once, in
 * the constructor, and answers every later lookup from that map. Each element whose local name is
 * file-tag, in any namespace, becomes an ElnerenFileTag through ToFileTag, which reads every field
 * through Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.Ectd.ELNEREN.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.ELNEREN.Logic
{
    /// <summary>
    /// Reads the file-tag elements of a valid-values document: the tag's name attribute, its
    /// title and description (child element or attribute), its realm (info-type) and whether it is
    /// deprecated.
    /// </summary>
    public class ElnerenValidValuesConfig : IElnerenValidValuesConfig
    {
        private readonly Dictionary<string, ElnerenFileTag> _fileTags;

        public ElnerenValidValuesConfig(XDocument validValues)
        {
            // A null document gives an empty map. Tags without a name are dropped, and of tags
            // whose names differ only in case the first in document order is kept; for example
            // "Cover" followed by "cover" keeps "Cover".
            _fileTags = (validValues?.Descendants().Where(e => e.Name.LocalName == "file-tag") ?? Enumerable.Empty<XElement>())
                .Select(ToFileTag)
                .Where(t => !string.IsNullOrEmpty(t.Name))
                .GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        }

        public ElnerenFileTag GetValidFileTag(string name)
        {
            if (name != null && _fileTags.TryGetValue(name, out var tag))
            {
                return tag;
            }
            // A null or unknown name never throws: the caller gets a new tag whose Name and Title
            // are the given name, with no description or realm, and Deprecated false.
            return new ElnerenFileTag { Name = name, Title = name };
        }

        private static ElnerenFileTag ToFileTag(XElement element)
        {
            // A missing title falls back to the name and a missing info-type to realm. Deprecated
            // is true only for the text "true" in any case.
            return new ElnerenFileTag
            {
                Name = Value(element, "name"),
                Title = Value(element, "title") ?? Value(element, "name"),
                Description = Value(element, "description"),
                Realm = Value(element, "info-type") ?? Value(element, "realm"),
                Deprecated = string.Equals(Value(element, "deprecated"), "true", StringComparison.OrdinalIgnoreCase)
            };
        }

        private static string Value(XElement element, string name)
        {
            // An attribute wins over a child element of the same local name. Attribute values are
            // returned as they are, while element text is trimmed; when neither exists the result
            // is null.
            return element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value
                   ?? element.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
        }
    }
}
