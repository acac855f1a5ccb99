using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>Correspondence kept in a Tortenex vault as documents of this type, subtype and classification.</summary>
    [Serializable]
    public class CorrespondenceTortenex : CorrespondenceSetting
    {
        public string Volume { get; set; }

        public string Type { get; set; }

        public string SubType { get; set; }

        public string Classification { get; set; }
    }
}
