/*
 * Pairs a set of target element names with a name-to-name metadata map.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Integration.Core.JsonConverters
{
    public class MetadataRule
    {
        public HashSet<string> TargetElements { get; set; }
        public Dictionary<string, string> MetadataMap { get; set; }
    }
}
