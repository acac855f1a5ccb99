/*
 * Eight variable categories numbered 0 to 7; this is not a flags enum, so a value holds just one
 * category.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public enum VariableType
    {
        IsDocumentBookmarkVariable,
            IsCrossReferenceVariable,
            IsDmsVariable,
            IsOutputPathVariable,
            IsTabVariable,
            IsVolumeNamingVariable,
            IsAutoNumberingVariable,
            IsTableVariable
    }
}
