using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>Correspondence kept in FirstDoc as documents of this docbase, type, subtype and unit.</summary>
    [Serializable]
    public class CorrespondenceFDRD : CorrespondenceSetting
    {
        public string Docbase { get; set; }

        public string DocumentType { get; set; }

        public string DocumentSubType { get; set; }

        public string DocumentUnit { get; set; }
    }
}
