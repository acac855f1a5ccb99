namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>A table a search attribute is read from, and how it joins the main table.</summary>
    public class TableInfo
    {
        public string Name { get; set; }

        public string Alias { get; set; }

        public string JoinedOperator { get; set; }

        public string JoinedTable { get; set; }

        public string JoinedCondition { get; set; }
    }
}
