using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>Correspondence kept in a folder of this name beside the sequences.</summary>
    [Serializable]
    public class CorrespondenceDMS : CorrespondenceSetting
    {
        public string FolderName { get; set; }
    }
}
