namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>What a criterion searches; stored as a short number.</summary>
    public enum SearchCriteriaType
    {
        Common = 0,
        Dossier = 1,
        MetaData = 2,
        DOSSIER = Dossier,
        METADATA = MetaData,
        Metadata = MetaData
    }
}
