namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// Category of an alternate title; its name is the value of the Category column of ectd_alternatetitle.
    /// </summary>
    public enum AltTitleCategory
    {
        Leaf,
        Folder
    }
}
