/*
 * Serializable record of a submission subtype name and its InActive flag.
 */
using System;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    [Serializable]
    public class FdaEsgSubmissionType
    {
        public string Subtype { get; set; }

        public bool InActive { get; set; }
    }
}
