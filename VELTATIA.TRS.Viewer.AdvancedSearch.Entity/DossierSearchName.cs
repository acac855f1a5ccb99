using System;

namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>A dossier attribute a search can use: its display name and column.</summary>
    [Serializable]
    public class DossierSearchName
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
