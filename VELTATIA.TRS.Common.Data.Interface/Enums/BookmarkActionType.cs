using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// Action of a bookmark as LM_BOOKMARK.ACTION_TYPE stores it: a page of the same document, a
    /// page of another document (DESTDOC_KEY), a named destination, or a URL.
    /// </summary>
    [Serializable]
    public enum BookmarkActionType
    {
        Page_all = 0,
        Local_file = 1,
        Named_Destination = 2,
        Url = 3
    }
}
