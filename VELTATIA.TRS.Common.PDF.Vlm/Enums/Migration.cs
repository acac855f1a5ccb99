/*
 * Migration modes numbered 0 to 2, with preserving the original as 0.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum Migration
    {
        MIGRATION_PRESERVE_ORIGINAL = 0,
        MIGRATION_GENERIC,
        MIGRATION_SPECIFIC
    }
}
