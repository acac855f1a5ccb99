namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>How a criterion joins the ones before it; stored by name.</summary>
    public enum SearchOperator
    {
        And,
        Or
    }
}
