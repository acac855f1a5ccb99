using System;

namespace VELTATIA.TRS.Viewer.AdvancedSearch.Entity
{
    /// <summary>A metadata attribute a search can use: its display name and attribute key.</summary>
    [Serializable]
    public class MetadataSearchName
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
