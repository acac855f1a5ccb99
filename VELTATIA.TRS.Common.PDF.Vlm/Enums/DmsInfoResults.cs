/*
 * Result codes 1 to 3: source failure, destination failure, success.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum DmsInfoResults
    {
        FAILED_GET_SRCDOC_INFO = 1,
        FAILED_GET_DESTDOC_INFO,
        SUCCESS_GET_DOCINFO
    }
}
