namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// PDF version choices of a hybrid document or volume output; the stored value is the empty
    /// string for these, else the version text the user typed.
    /// </summary>
    public enum OutputPDFVersion
    {
        REPDF,
        ORIGINAL,
        NONE
    }
}
