namespace VELTATIA.TRS.Pub.Main.Interface.Enums
{
    /// <summary>
    /// What a publication export writes: everything, the options (with or without tables), or the
    /// node tree (plain or extended).
    /// </summary>
    public enum OptionsType
    {
        All,
        Options,
        OptionTable,
        Tree,
        ExtendedTree
    }
}
