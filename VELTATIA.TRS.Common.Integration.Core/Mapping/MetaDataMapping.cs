/*
 * Turns mapping XML documents supplied by derived classes into case-insensitive lookup
 * dictionaries. Each public lookup asks the abstract GetMetaDataMappingXmlDocument for a document
 * of one mapping type, picks the first map element under the root whose attributes match, and
 * projects its matching child elements into key-value pairs. The two regional lookups read the
 * RegionalOP document and match the region against DtdName. The ICH lookup reads the Ich document
 * and also matches the category. FileName and CachingKey are protected and are not read within
 * this class.
 */
using VELTATIA.TRS.Common.Integration.Interface;
using VELTATIA.TRS.Common.Integration.Interface.Enum;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Xml;

namespace VELTATIA.TRS.Common.Integration.Core.Mapping
{
    /// <summary>
    /// Reads mapping XML into dictionaries for the region and version set in the constructor. A
    /// null document, a missing map element or a missing region gives null rather than an empty
    /// dictionary.
    /// </summary>
    public abstract class MetaDataMapping : IMetaDataMapping
    {
        public virtual string MapElementName => "map";

        public virtual string MapRegionAttribute => "region";

        public virtual string MapVersionAttribute => "version";

        public virtual string MapCategoryAttribute => "category";

        public virtual string MapGroupElementName => "mapGroup";

        public virtual string MapGroupTemplateNodeIdAttribute => "templateNodeId";

        public virtual string MapGroupSourceAttribute => "source";

        public virtual string MetaDataElementName => "metadata";

        public virtual string MetaDataNameAttribute => "name";
        public virtual string MetaDataMappingNameAttribute => "mappingName";
        protected string DtdName { get; }
        protected string DtdVersion { get; }
        /// <summary>
        /// Category stays null when the two-argument constructor is used, and that null is then
        /// what the ICH lookup compares against.
        /// </summary>
        protected string Category { get; }
        /// <summary>
        /// Backing field for CachingKey, which stays null until a value is assigned, so the getter
        /// returns null before the first assignment.
        /// </summary>
        private string _cachingKey;
        public abstract string PrefixName { get; }
        protected string FileName
        {
            get
            {
                string fileName = string.Empty;
                if (!string.IsNullOrEmpty(DtdName) && !string.IsNullOrEmpty(DtdVersion))
                {
                    // Dots are removed from the version, for example prefix "p", name "eu" and
                    // version "3.0.1" give "p-eu-301.xml". If either part is empty the name is
                    // empty.
                    fileName = PrefixName + "-" + DtdName + "-" + DtdVersion.Replace(".", "") + ".xml";
                }
                return fileName;
            }
        }

        protected string CachingKey
        {
            get => _cachingKey;
            // Every assigned value gets the "MetaDataMapping-" prefix, so the getter never returns
            // the raw value.
            set => _cachingKey = "MetaDataMapping-" + value;
        }
        /// <summary>
        /// MemoryCache.Default is shared across the process, and the CachingKey prefix keeps keys
        /// set through it apart from other keys such as the Category-Type-Version keys of
        /// MappingTemplate.
        /// </summary>
        protected readonly System.Runtime.Caching.ObjectCache metaDataMappingCaching = MemoryCache.Default;

        public MetaDataMapping(string dtdName,string dtdVersion)
        {
            DtdName = dtdName;
            DtdVersion = dtdVersion;
        }

        /// <summary>
        /// Category is only set by this overload, and the ICH lookup compares against it.
        /// </summary>
        public MetaDataMapping(string dtdName, string dtdVersion,string category)
        {
            DtdName = dtdName;
            DtdVersion = dtdVersion;
            Category = category;
        }


        public abstract string GetMetaDataMappingFileName(string dtdName, string dtdVersion);

        public virtual Dictionary<string, string> GetRegionalMetaDataGroupMappings()
        {
            XmlDocument document = GetMetaDataMappingXmlDocument(MetaDataMappingType.RegionalOP);
            // A null document from the derived class ends the lookup with null.
            if (document is null) return null;
            XmlElement mappingEle = document.DocumentElement;
            // DocumentElement is null for a document without a root, and the null-conditional
            // turns that into a null result. SelectNodes with a bare name matches only direct
            // children of the root.
            var elements = mappingEle?.SelectNodes(MapElementName);
            // Only the first map element matching region and version is used.
            XmlElement mapEle=elements is null ? null : elements.Cast<XmlElement>()
                .Where(element => StringHelper.Equals(element.GetAttribute(MapRegionAttribute), DtdName, true, true, true)
               && StringHelper.Equals(element.GetAttribute(MapVersionAttribute), DtdVersion,true,true,true))
               .FirstOrDefault();
            // GetAttribute returns an empty string for a missing attribute, so two mapGroup
            // elements without templateNodeId collide. Ids that differ only in case, such as "A1"
            // and "a1", also collide, and ToDictionary then throws ArgumentException.
            var metaDataMappings = mapEle is null ? null : mapEle.SelectNodes(MapGroupElementName).Cast<XmlElement>()
                .Select(element => new
                {
                    key = element.GetAttribute(MapGroupTemplateNodeIdAttribute),
                    value = element.GetAttribute(MapGroupSourceAttribute)
                })
                .ToDictionary(mapping => mapping.key, mapping => mapping.value, StringComparer.OrdinalIgnoreCase);
            return metaDataMappings;
        }

        public virtual Dictionary<string, string> GetRegionalMetaDataMappings()
        {
            XmlDocument document = GetMetaDataMappingXmlDocument(MetaDataMappingType.RegionalOP);
            if (document is null) return null;
            XmlElement mappingEle = document.DocumentElement;
            var elements = mappingEle?.SelectNodes(MapElementName);
            // The map element is chosen by the same region and version test as in the group
            // lookup.
            XmlElement mapEle =elements is null? null :elements.Cast<XmlElement>()
                .Where(element => StringHelper.Equals(element.GetAttribute(MapRegionAttribute), DtdName, true, true, true)
                 && StringHelper.Equals(element.GetAttribute(MapVersionAttribute), DtdVersion, true, true, true))
                .FirstOrDefault();
            // The key is the mapping name and the value is the metadata name. The ICH lookup uses
            // the opposite direction.
            var metaDataMappings = mapEle is null ? null : mapEle.SelectNodes(MetaDataElementName).Cast<XmlElement>()
                .Select(element => new
                {
                    key = element.GetAttribute(MetaDataMappingNameAttribute),
                    value = element.GetAttribute(MetaDataNameAttribute)
                })
                .ToDictionary(mapping => mapping.key, mapping => mapping.value, StringComparer.OrdinalIgnoreCase);
            return metaDataMappings;
        }

        public virtual Dictionary<string, string> GetIchMetaDataMappings()
        {
            XmlDocument document = GetMetaDataMappingXmlDocument(MetaDataMappingType.Ich);
            if (document is null) return null;
            XmlElement mappingEle = document.DocumentElement;
            var elements = mappingEle?.SelectNodes(MapElementName);
            // The region is matched against the enum name "Ich" as ToString produces it rather
            // than DtdName, and the category attribute must match as well.
            XmlElement mapEle = elements is null ? null : elements.Cast<XmlElement>()
                .Where(element => StringHelper.Equals(element.GetAttribute(MapRegionAttribute), MetaDataMappingType.Ich.ToString(), true, true, true)
                && StringHelper.Equals(element.GetAttribute(MapVersionAttribute), DtdVersion, true, true, true) 
                && StringHelper.Equals(element.GetAttribute(MapCategoryAttribute), Category, true, true, true))
                .FirstOrDefault();
            // Keys here are metadata names, so two metadata elements with the same name in any
            // case, or with no name attribute, make ToDictionary throw ArgumentException.
            var metaDataMappings = mapEle is null ? null : mapEle.SelectNodes(MetaDataElementName).Cast<XmlElement>()
                .Select(element => new
                {
                    key = element.GetAttribute(MetaDataNameAttribute),
                    value = element.GetAttribute(MetaDataMappingNameAttribute)
                })
                .ToDictionary(mapping => mapping.key, mapping => mapping.value, StringComparer.OrdinalIgnoreCase);
            return metaDataMappings;
        }

        /// <summary>
        /// The document returned here feeds all three lookups, and a null return makes each of them
        /// return null.
        /// </summary>
        public abstract XmlDocument GetMetaDataMappingXmlDocument(MetaDataMappingType mappingType);
    }
}
