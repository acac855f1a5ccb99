using System;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.US.Entity
{
    /// <summary>A US eCTD4 sequence; US sequences may be grouped (one primary, other applications linked to it).</summary>
    [Serializable]
    public class UsEctd4Submission : Ectd4Submission
    {
        public UsEctd4Submission()
            : base("US")
        {
        }
    }
}
