using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// Master page of a cover page or template. The cover page stores it as a number in
    /// velvovo_pub_coverpage.MasterPageType: 1 = FirstPage, 2 = MiddlePage, 3 = LastPage.
    /// </summary>
    [Serializable]
    public enum MasterPageType
    {
        None = 0,
        FirstPage = 1,
        MiddlePage = 2,
        LastPage = 3,
        Custom = 4,
        Left = 5,
        Delivered = 6,
        PUBLICATION = 7,
        PubDefault = 8,
        VolDefault = 9,
        Override = 10,
        Publication = 11,
        Volume = 12,
        Global = 13,
        Implicit = 14,
        Local = 15,
        LEFT = 16,
        // A master page merged onto the document before publishing (an exported publication keeps it)
        PreMaster = 17
    }
}
