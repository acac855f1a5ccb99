namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>A regional metadata attribute used to navigate to a dossier of a region version.</summary>
    public class RegionalCriteria
    {
        public string Name { get; set; }

        public string AttributeValue { get; set; }

        public string Version { get; set; }
    }
}
