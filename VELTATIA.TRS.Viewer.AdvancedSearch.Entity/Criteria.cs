namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    public class Criteria
    {
        public string ColumnName { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The value a search sends for this attribute: its column name.</summary>
        public string Value => ColumnName;
    }
}
