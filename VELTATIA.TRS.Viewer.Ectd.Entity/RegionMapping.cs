/*
 * Data holders for a named region mapping and its per-metadata old and new values with an updated
 * version; they carry no behaviour.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class RegionMapping
    {
        public string MappingName { get; set; }
        public List<RegionMappingMetadata> Metadatas { get; set; }
    }

    public class RegionMappingMetadata
    {
        public string Name { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        public string UpdatedVersion { get; set; }
    }
}
