namespace VELTATIA.TRS.Viewer.Ectd.XP.Logic
{
    /// <summary>
    /// Template categories of in-progress node groups; the name is compared with TemplateCategory.
    /// </summary>
    public enum TemplateNodeType
    {
        METADATA
    }
}
