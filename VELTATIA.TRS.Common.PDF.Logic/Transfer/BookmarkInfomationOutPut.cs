namespace VELTATIA.TRS.Common.PDF.Logic.Transfer
{
    /// <summary>
    /// Position of the rows in the object array returned for a bookmark query; position 0 holds the
    /// success flag.
    /// </summary>
    public enum BookmarkInfomationOutPut
    {
        BmInfomation = 1
    }
}
