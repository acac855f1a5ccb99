/*
 * Marks a document as source (1) or destination (2).
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum DocumentType
    {
        TYPE_SRCDOC=1,
        TYPE_DESTDOC
    }
}
