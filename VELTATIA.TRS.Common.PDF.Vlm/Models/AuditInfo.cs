/*
 * Defines audit levels and per-hyperlink audit result codes. Each code is a single bit in the
 * internal, external, property or no-data range, and each group's _ALL member combines that
 * group's bits for masking.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{

    /// <summary>
    /// enum to set types of audit levels
    /// </summary>
    public enum AuditLevel
    {
        OPEN_FILE = 0,
        OPEN_EXTERNAL_DOC

    }

    /// <summary>
    /// enum to set audit results of each hyperlink
    /// </summary>
    public enum AuditResult
    {
        /// <summary>
        /// NO_ERROR has no bits set.
        /// </summary>
        NO_ERROR = 0x00000000,    //no error
        AR_INTERNAL_INVALID_PAGE = 0x00000001,
        AR_INTERNAL_INVALID_NAMED = 0x00000002,  //destination named
        AR_INTERNAL_CHECK3 = 0x00000004,    //reserved

        /// <summary>
        /// 0x7 is 0x1 | 0x2 | 0x4, the three internal bits.
        /// </summary>
        AR_INTERNAL_ALL = 0x00000007,   //check internal links

        AR_EXTERNAL_INVALID_LEAF = 0x00000008,
        AR_EXTERNAL_INVALID_PAGE = 0x00000010,
        AR_EXTERNAL_INVALID_FILE = 0x00000020,
        AR_EXTERNAL_INVALID_NAMED = 0x00000040,
        AR_EXTERNAL_NOTAPPLICABLE = 0x00000080,

        /// <summary>
        /// 0xF8 is 0x08 | 0x10 | 0x20 | 0x40 | 0x80, the five external bits.
        /// </summary>
        AR_EXTERNAL_ALL = 0x000000F8,



        AR_PROPERTY_INVAILD_ACTION = 0x00000100,
        AR_PROPERTY_INVAILD_NAMED = 0x00000200,
        AR_PROPERTY_INVAILD_MAGNIFICATION = 0x00000400,
        AR_PROPERTY_INVAILD_ZOOMRECT = 0x00000800,
        AR_PROPERTY_INVAILD_ZOOM = 0x00001000,
        AR_PROPERTY_INVAILD_LINK = 0x00002000,
        AR_PROPERTY_INVALID_LINK_RECT = 0x00004000,
        AR_PROPERTY_INVALID_BOOKMARK = 0x00008000,
        AR_PROPERTY_NOTAPPLICABLE_ACTION = 0x00010000,
        /// <summary>
        /// 0x1FF00 covers the nine bits from 0x100 through 0x10000.
        /// </summary>
        AR_PROPERTY_ALL = 0x0001ff00,

        AR_NODATA_INTERNAL = 0x00100000,
        AR_NODATA_EXTERNAL = 0x00200000,
        AR_NODATA_PROPERTY = 0x00400000,
        /// <summary>
        /// 0x700000 is 0x100000 | 0x200000 | 0x400000.
        /// </summary>
        AR_NODATA_ALL = 0x00700000


    }


}
