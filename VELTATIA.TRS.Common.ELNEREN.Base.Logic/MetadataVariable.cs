/*
 * Supplies fixed display labels for the metadata fields declared by the core MetadataVariable.
 */
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class MetadataVariable : VELTATIA.TRS.Common.Core.Logic.MetadataVariable
    {
        #region Variables

        /// <summary>
        /// Each override returns a constant string fixed at construction, and labels may contain
        /// spaces, as in Study ID.
        /// </summary>
        public override string Title { get; } = "Title";
        public override string StudyId { get; } = "Study ID";
        public override string Category { get; } = "Category";
        public override string InfoType { get; } = "Info Type";
        public override string Value { get; } = "Value";
        public override string FileTag { get; } = "File Tag";
        public override string Property { get; } = "Property";

        #endregion
    }
}
