using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Interface
{
    /// <summary>
    /// Sort order of metadata items in the ISM lists; regional packages give the base value and
    /// the offset by metadata name.
    /// </summary>
    public interface IListViewItemComparerLogic
    {
        int SortValue(IMetadataNameValue item);

        int SortBaseValue(IEctdSubmMetadata item);

        int SortBaseValue();

        int SortValue(IEctdSubmMetadata item);

        int SortValue(string metadataname, int baseValue);
    }
}
