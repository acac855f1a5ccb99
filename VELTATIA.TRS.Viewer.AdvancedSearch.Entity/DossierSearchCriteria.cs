namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>A configured dossier search attribute and the table its column is in.</summary>
    public class DossierSearchCriteria
    {
        public TableInfo Table { get; set; }

        public Criteria Criteria { get; set; }
    }
}
