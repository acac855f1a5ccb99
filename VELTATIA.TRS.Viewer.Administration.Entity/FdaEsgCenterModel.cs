using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Administration.Entity
{
    /// <summary>An FDA ESG center and the submission types sent to it.</summary>
    [Serializable]
    public class FdaEsgCenterModel
    {
        public int ConfigKey { get; set; }

        public string Center { get; set; }

        public string Description { get; set; }

        public bool InActive { get; set; }

        public List<FdaEsgSubmissionType> SubmissionTypes { get; set; } = new List<FdaEsgSubmissionType>();
    }
}
