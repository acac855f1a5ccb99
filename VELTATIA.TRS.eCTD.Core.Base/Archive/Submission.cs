/*
 * Archive submission that adds a factory method on top of SubmissionBase.
 */
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Archive;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive;

public class Submission : SubmissionBase, ISubmission
{
  public Submission()
  {
  }

  public Submission(IApplication application,
                          Common.Core.Interface.ISubmission submission)
    : base(application, submission)
  {

  }

  /// <summary>
  /// Returns a new instance built from the given application and submission; this instance's state
  /// is neither used nor changed.
  /// </summary>
  public ISubmission CreateSubmission(IApplication application, Common.Core.Interface.ISubmission submission)
  {
        Submission submissionF = new Submission(application, submission);
        return submissionF;
  }
}
