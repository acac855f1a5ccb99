using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>
    /// A non-eCTD dossier subtype: a dossier folder whose files match Criteria ("|"-separated
    /// patterns, searched DNPLevel folders down) gets Type when IsAutoMatch is set. Subtypes are
    /// tried in Order.
    /// </summary>
    [Serializable]
    public class Subtype
    {
        public int Key { get; set; }

        public string Type { get; set; }

        public string Criteria { get; set; }

        public int DNPLevel { get; set; }

        public bool IsAutoMatch { get; set; }

        public int Order { get; set; }
    }
}
