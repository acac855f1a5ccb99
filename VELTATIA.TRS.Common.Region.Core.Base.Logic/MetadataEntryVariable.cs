namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for MetadataEntryVariable.
    /// </summary>
    public class MetadataEntryVariable : Common.Core.Logic.MetadataEntryVariable
    {
        /// <summary>
        /// Adds no members of its own; all behaviour comes from the base MetadataEntryVariable.
        /// </summary>
        public MetadataEntryVariable()
        {
        }


    }
}
