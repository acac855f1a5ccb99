namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets
{
    /// <summary>
    /// Pairs a field value with its numeric key.
    /// </summary>
    public class DossierFieldByColorModel
    {
        public string Field { get; set; }
        public int Key { get; set; }
    }
}
