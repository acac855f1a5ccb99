/*
 * Region clone of a submission. It is built from a submission alone or from an application plus a
 * submission, and both are passed straight to the core Clone.Submission. The using aliases fix
 * ISubmission to the Common.Core interface and IApplication to the clone interface.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Clone;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
using ISubmission = VELTATIA.TRS.Common.Core.Interface.ISubmission;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Clones
{
    public class Submission : eCTD.Core.Base.Clone.Submission
    {
        public Submission(ISubmission coreRegionSubmission) : base(coreRegionSubmission)
        {

        }

        public Submission(IApplication application, ISubmission submission) : base(application, submission)
        {
        }
    }
}
