namespace VELTATIA.TRS.eCTD.Core.Interface
{
    /// <summary>
    /// Template categories; their names are the category texts stored with the eCTD templates.
    /// </summary>
    public enum TemplateCategoryEnum
    {
        REGIONAL,
        ICH
    }
}
