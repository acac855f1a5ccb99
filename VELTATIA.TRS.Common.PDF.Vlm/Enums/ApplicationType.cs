/*
 * Application kinds numbered 0 to 6, starting with NONE_APP.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum ApplicationType
    {
        NONE_APP=0,
        ECTDXPRESS,
        ADOBE_ACROBAT,
        VELVOVO_PUBLISHER,
        WEB_BROWSE,
        TRS_VIEWER,
    ECTD4
    } 
}
