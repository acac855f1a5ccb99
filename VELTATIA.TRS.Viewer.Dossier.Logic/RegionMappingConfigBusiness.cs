/*
 * Holds a fixed, in-code table of region metadata mappings behind a lazily created singleton, and
 * rewrites metadata text according to it. The table has one region, "EU", with two entries that
 * map country EMEA to EMA at versions 2.0 and 3.0. Callers fetch a region's entries, narrow them
 * by version through ConvertToVersionNumnber in either direction, and pass the result to
 * GetValueByRegionsMapping. Versions are compared as doubles: an empty version gives -1 and an
 * unparsable one gives 0.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    public class RegionMappingConfigBusiness
    {
        #region Fields
        private List<RegionMapping> _regions;
        #endregion
        #region Properties
        public List<RegionMapping> Regions { get { return _regions; } }
        
        #endregion
        #region Constructors
        private RegionMappingConfigBusiness()
        {
            _regions = InitialRegionMappingConfiguration();
        }
        #endregion
        #region Methods
        public static RegionMappingConfigBusiness Instance { get { return _lazy.Value; } }
        /// <summary>
        /// Returns null for an unknown region, unlike the two-argument overload. It hands back the
        /// singleton's own list, so changes to that list alter later lookups.
        /// </summary>
        public List<RegionMappingMetadata> GetMetadataMappingConfigurations(string regionName)
        {
            RegionMapping region = Instance.Regions.FirstOrDefault(s => s.MappingName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase));
            if (region == null) return null;
            return region.Metadatas;
        }
        /// <summary>
        /// Keeps entries introduced at or before regionVersion. For example, "2.5" gives 2.5, so
        /// the 2.0 entry is kept and the 3.0 entry is dropped. An empty regionVersion gives -1 and
        /// keeps none, and an unknown region yields an empty list.
        /// </summary>
        public List<RegionMappingMetadata> GetMetadataMappingConfigurations(string regionName, string regionVersion)
        {
            List<RegionMappingMetadata> result = new List<RegionMappingMetadata>();
            RegionMapping region = Instance.Regions.FirstOrDefault(s => s.MappingName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase));
            if(region != null)
            {
                result = region.Metadatas.Where(s => ConvertToVersionNumnber(s.UpdatedVersion) <= ConvertToVersionNumnber(regionVersion)).ToList();
            }
            return result;
        }
        /// <summary>
        /// With an empty name, value is treated as text made of
        /// "name&amp;nbsp:&amp;nbspvalue&amp;nbsp" fragments, and each entry's fragment is
        /// rewritten. With a name, only entries of that name apply and value is matched directly.
        /// An empty regionMappingName rewrites old values to NewValue; otherwise both old and new
        /// values become regionMappingName. Entries apply in list order, each working on the result
        /// of the one before.
        /// </summary>
        public string GetValueByRegionsMapping(List<RegionMappingMetadata> metadatadas, string name, string value, string regionMappingName)
        {
            // Pattern for a "name : value" fragment joined by the literal "&nbsp" text. For
            // example, country/EMEA gives "country&nbsp:&nbspEMEA&nbsp".
            string oriMetadataValue = "{0}&nbsp:&nbsp{1}&nbsp";
            foreach(var metadata in metadatadas)
            {
                if(name.Length == 0)
                {
                    string oldMetadataValue = string.Format(oriMetadataValue, metadata.Name, metadata.OldValue);
                    string newMetadataValue = string.Format(oriMetadataValue, metadata.Name, metadata.NewValue);
                    string regionMetadataValue = string.Format(oriMetadataValue, metadata.Name, regionMappingName);
                    // The exact-case test uses a plain Replace. The branch below does the same
                    // work case-insensitively through Regex, where the fragment text acts as a
                    // pattern.
                    if (value.Contains(oldMetadataValue))
                    {
                        if (regionMappingName.Length == 0)
                        {
                            value = value.Replace(oldMetadataValue, newMetadataValue);
                        }
                        else
                        {
                            value = value.Replace(oldMetadataValue, regionMetadataValue);
                        }
                    }
                    else
                    {
                        // Replacing the new fragment with itself while ignoring case normalises
                        // its casing, so "country&nbsp:&nbspema&nbsp" becomes
                        // "country&nbsp:&nbspEMA&nbsp".
                        value = Regex.Replace(value, newMetadataValue, newMetadataValue, RegexOptions.IgnoreCase);
                        if (regionMappingName.Length == 0)
                        {
                            value = Regex.Replace(value, oldMetadataValue, newMetadataValue, RegexOptions.IgnoreCase);
                        }
                        else
                        {
                            // Example with regionMappingName "EU": a fragment ending in EMA
                            // becomes "country&nbsp:&nbspEU&nbsp". This step is skipped when the
                            // region name already equals NewValue, and the next line then maps any
                            // EMEA fragment to the region name as well.
                            if(!regionMappingName.Equals(metadata.NewValue, StringComparison.InvariantCultureIgnoreCase))
                            {
                                value = Regex.Replace(value, newMetadataValue, regionMetadataValue, RegexOptions.IgnoreCase);
                            }
                            value = Regex.Replace(value, oldMetadataValue, regionMetadataValue, RegexOptions.IgnoreCase);
                        }
                    }
                }
                else
                {
                    if(name.Equals(metadata.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (regionMappingName.Length == 0)
                        {
                            // Here OldValue itself is the pattern and it matches anywhere in
                            // value, so "emea" in any case becomes "EMA".
                            value = Regex.Replace(value, metadata.OldValue, metadata.NewValue, RegexOptions.IgnoreCase);
                        }
                        else
                        {
                            value = Regex.Replace(value, metadata.NewValue, regionMappingName, RegexOptions.IgnoreCase);
                            if(!regionMappingName.Equals(metadata.NewValue, StringComparison.InvariantCultureIgnoreCase))
                            {
                                value = Regex.Replace(value, metadata.NewValue, regionMappingName, RegexOptions.IgnoreCase);
                            }
                            value = Regex.Replace(value, metadata.OldValue, regionMappingName, RegexOptions.IgnoreCase);
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Works in the reverse direction of the two-argument lookup: it keeps entries updated at
        /// or after version. So "2.0" keeps both EU entries, "3.0" keeps only the 3.0 one, and an
        /// empty version (-1) keeps all. metadataName must not be null, since its Length is read;
        /// an empty name means no name filter.
        /// </summary>
        public List<RegionMappingMetadata> GetMetadataMappingWithVersionAndName(List<RegionMappingMetadata> metdatadas, string version, string metadataName)
        {
            if (metadataName.Length > 0)
            {
                return metdatadas.Where(s => ConvertToVersionNumnber(s.UpdatedVersion) 
                    >= ConvertToVersionNumnber(version) && s.Name.Equals(metadataName, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }
            else
                return metdatadas.Where(s => ConvertToVersionNumnber(s.UpdatedVersion) >= ConvertToVersionNumnber(version)).ToList();
        }
        /// <summary>
        /// The two entries differ only in UpdatedVersion, so a version filter decides how many
        /// identical mappings reach GetValueByRegionsMapping.
        /// </summary>
        private List<RegionMapping> InitialRegionMappingConfiguration()
        {
            List<RegionMapping> regions = new List<RegionMapping>();
            RegionMapping region = new RegionMapping
            {
                MappingName = "EU",
                Metadatas = new List<RegionMappingMetadata>()
            };
            //Version 2.0
            RegionMappingMetadata metadata = new RegionMappingMetadata()
            {
                Name = "country",
                OldValue = "EMEA",
                NewValue = "EMA",
                UpdatedVersion = "2.0"
            };
            region.Metadatas.Add(metadata);
            //Version 3.0
            metadata = new RegionMappingMetadata()
            {
                Name = "country",
                OldValue = "EMEA",
                NewValue = "EMA",
                UpdatedVersion = "3.0"
            };
            region.Metadatas.Add(metadata);
            regions.Add(region);

            return regions;
        }
        /// <summary>
        /// Folds the version into one decimal: the leading digits are kept whole and every later
        /// digit is joined after a single point. For example, "1.2.3" splits into "1" and ".2.3",
        /// which becomes ".23", giving 1.23; "2.0" gives 2.0 and "2" gives 2. Spaces are removed
        /// first. Null or empty returns -1, while a string that fails to parse returns 0, because
        /// TryParse sets its out value to 0 on failure.
        /// </summary>
        private double ConvertToVersionNumnber(string version)
        {
            double result = -1;
            if (string.IsNullOrEmpty(version)) return result;
            version = version.Replace(" ", string.Empty);
            string numVersion = Regex.Replace(version, "([.])+([0-9])+", string.Empty, RegexOptions.IgnoreCase);
            string minVersion = Regex.Replace(version, "^([0-9])+", string.Empty, RegexOptions.IgnoreCase);
            if (!string.IsNullOrEmpty(minVersion))
            {
                if (minVersion.Split('.').Length > 1)
                {
                    minVersion = minVersion.Replace(".", string.Empty);
                    minVersion = string.Format(".{0}", minVersion);
                }
            }
            string fullVersion = string.Format("{0}{1}", numVersion, minVersion);
            if (double.TryParse(fullVersion, out result))
            {
                return result;
            }
            else
                return result;
        }
        #endregion End Method
        #region LazyInit
        /// <summary>
        /// Lazy&lt;T&gt; initialises thread-safely by default, so the table is built once. The
        /// public methods read Instance.Regions, which is the same single object because the
        /// constructor is private.
        /// </summary>
        static readonly Lazy<RegionMappingConfigBusiness> _lazy = new Lazy<RegionMappingConfigBusiness>(
            () => new RegionMappingConfigBusiness());
        #endregion
    }
}
