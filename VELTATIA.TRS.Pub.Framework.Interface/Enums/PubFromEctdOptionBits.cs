using System;

namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// This defines bit flags that drive the "New Pub from eCTD" wizard options.
    /// </summary>
    [Flags]
    public enum PubFromEctdOptionBits
    {
        None = 0,
        /// <summary>
        /// Do not create a top level outline node.
        /// </summary>
        LeaveEmptyOutline = 0x00000001,
        /// <summary>
        /// When a LeaveEmptyOutline publication is opened, an informational message box appears with a "Do Not Show Again" option.
        /// </summary>
        PdfRenditionOnly = 0X00000002,
        /// <summary>
        /// NotMigrateLinks
        /// </summary>
        NotMigrateLinks = 0X00000004,
        Trail_Attachments_Outline_Contents = LeaveEmptyOutline,
        Publish_From_PDF_Only = PdfRenditionOnly,
        Do_Not_Migrate_Links = NotMigrateLinks
    }
}
