namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum LinkType
    {
        /// <summary>
        /// 0 means all links. Locked is 1 and unlocked is 2.
        /// </summary>
        ALL_LINK = 0,
        LOCKED_LINK,
        UNLOCKED_LINK,
        Hyperlink = ALL_LINK,
        /// <summary>
        /// The links already on a migration's destination document: all of them.
        /// </summary>
        Destination = ALL_LINK
    }
}
