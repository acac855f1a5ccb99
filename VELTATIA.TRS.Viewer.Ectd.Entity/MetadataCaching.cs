/*
 * Holds an implementation name and a list of string-keyed config dictionaries, created empty, for
 * metadata caching settings.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class MetadataCaching
    {
        public MetadataCaching()
        {
            MetadataConfigs = new List<Dictionary<string, string>>();
        }
        public string Implementation { get; set; }

        public List<Dictionary<string, string>> MetadataConfigs { get; set; }
    }
}
