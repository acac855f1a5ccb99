/*
 * An Ectd4Submission whose region is always "EU", fixed in its constructor; marked Serializable.
 */
using System;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.EU.Entity
{
    /// <summary>An EU eCTD4 sequence.</summary>
    [Serializable]
    public class EuEctd4Submission : Ectd4Submission
    {
        public EuEctd4Submission()
            : base("EU")
        {
        }
    }
}
