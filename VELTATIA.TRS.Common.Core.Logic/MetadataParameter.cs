/*
 * Plain settings object naming one metadata parameter and its version, with flags for multiple
 * values and forced value migration.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetadataParameter : IMetadataParameter
    {
        public string MetadataName { get; set; }
        public string MetadataVersionName { get; set; }
        public bool IsMultiple { get; set; }        
        public bool ForceValueMigration { get; set; }
    }
}
