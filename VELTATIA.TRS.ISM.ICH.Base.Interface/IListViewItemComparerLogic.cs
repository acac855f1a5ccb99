namespace VELTATIA.TRS.ISM.ICH.Base.Interface
{
    /// <summary>
    /// Sort order of ICH metadata items in the ISM lists: the package base value plus an offset by
    /// metadata name.
    /// </summary>
    public interface IListViewItemComparerLogic
    {
        int SortValue(string metadataname, int baseValue);

        int SortBaseValue();
    }
}
