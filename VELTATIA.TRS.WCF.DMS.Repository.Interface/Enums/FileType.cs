/*
 * Plain enum listing seven file formats plus a final Other member.
 */
namespace VELTATIA.TRS.WCF.DMS.Repository.Interface.Enums
{
    public enum FileType
    {
        PDF,
        JPG,
        PNG,
        BMP,
        GIF,
        DOCX,
        DOC,
        Other
    }
}
