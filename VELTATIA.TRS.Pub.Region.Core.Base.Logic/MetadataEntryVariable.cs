/*
 * Overrides the inherited metadata names so that Product, Substance, Indication, Novel Excipient
 * and Excipient each map to a fixed string, and only the novel excipient name contains a space.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class MetadataEntryVariable : Common.Region.Core.Base.Logic.MetadataEntryVariable
    {
        #region MetaData

        public override string Product { get; } = "Product";

        public override string Substance { get; } = "Substance";

        public override string Indication { get; } = "Indication";

        public override string NovelExcipient { get; } = "Novel Excipient";

        public override string Excipient { get; } = "Excipient";

        #endregion
    }
}
