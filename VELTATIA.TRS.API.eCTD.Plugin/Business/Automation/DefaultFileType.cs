/*
 * Numbers the default file kinds from 1, so 0 matches no member.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Automation
{
    public enum DefaultFileType
    {
        MappingFile = 1,
        CompilationOptsFile,
        PublicationOptsFile,
        PublishingOptsFile,
    }
}
