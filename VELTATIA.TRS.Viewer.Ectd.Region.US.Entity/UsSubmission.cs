/*
 * Models a US submission that can be grouped, tagging itself "US" through the base constructor and
 * linking to a primary and a non-primary submission.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.Entity
{
    [DataContract(IsReference = true)]
    public class UsSubmission : Submission, IGroupSubmission
    {
        public UsSubmission() : base("US") { }

        [DataMember]
        public override GroupedSubmissionType GroupedSubmissionType { get; set; }

        [DataMember]
        public Submission PrimarySubmission { get; set; }
        /// <summary>
        /// Has no DataMember, so unlike PrimarySubmission it is left out of data contract
        /// serialization.
        /// </summary>
        public Submission NonPrimarySubmission { get; set; }

        public override Submission CloneObject()
        {
            return Util.CloneObject(this) as UsSubmission;
        }

    }
}
