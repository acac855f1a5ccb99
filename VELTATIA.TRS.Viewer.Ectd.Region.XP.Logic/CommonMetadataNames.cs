/*
 * Holds a shared constant for a regional metadata name.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic
{
    public static class CommonMetadataNames 
    {
        public const string RELATED_ECTD_SEQUENCE = "related-ectd-sequence";
    }
}    
