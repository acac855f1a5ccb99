namespace VELTATIA.TRS.ISM.Admin.Logic.Dialogs
{
    /// <summary>
    /// The submission status management dialog of the administration. The API plugin keeps the
    /// statuses through its own SubmissionStatus business and takes nothing from this class yet.
    /// </summary>
    public class SubmissionStatusManagementLogic
    {
    }
}
