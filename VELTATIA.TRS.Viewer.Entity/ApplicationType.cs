/*
 * Numbers the kinds of application. Some names differ only by case yet hold different values, so
 * pick a member by its exact name.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
     public enum ApplicationType
    {
        eCTD = 0,
        NoneCTD = 1,
        TMF = 2,
        eCTD4 = 3,
        EAEU = 4,
        UnKnown=5,
        None = 6, //for TMF application which has no PDF and LEAF
        All = 7,
        EaEu = 8,
        Ectd = 9,
        Ectd4 = 10,
        NonEctd = 11,
        Undefined = 12,
        ECTD = 13,
        /// <summary>
        /// Every member from here down is an alias for an earlier value. For example, Link11,
        /// EctdApplication and eCTD are all 0, while Ectd (9) and ECTD (13) are separate values.
        /// </summary>
        Link11 = eCTD,
        Link13 = NoneCTD,
        Link14 = eCTD4,
        VTMF = TMF,
        UniversalFile = EAEU,
        Unknow = UnKnown,
        EctdApplication = eCTD,
        NonEctdApplication = NoneCTD,
        eCTD4Application = eCTD4,
        EAEUApplication = EAEU,
        Tmf = TMF,
        Unknown = UnKnown
    }
}
