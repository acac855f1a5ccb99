/*
 * Removes submissions from eCTD applications. RemoveGroupSubmission loads an application by key,
 * deletes one of its submissions from the database, and deletes the application itself when it has
 * no submissions left. Derived classes implement RemoveSubmission.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class RemoveApplicationDlgLogic : Interface.IRemoveApplicationDlgLogic
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        public abstract void RemoveSubmission(ISubmission selSubmission);

        public bool RemoveGroupSubmission(long applicationKey, long submissionKey)
        {
            try
            {
                // If either key is zero or negative, the method does nothing at all but still
                // returns true.
                if (applicationKey > 0 && submissionKey > 0)
                {
                    // The injected factory's object has to be an EctdApplication. If it is not,
                    // the "as" cast gives null, the call throws, and the catch below logs the
                    // exception.
                    IEctdApplication app =
                        (CreateEctdApplication() as EctdApplication).LoadSimpleApp(Convert.ToInt64(applicationKey), true);
                    if (app != null)
                    {
                        var subResult =
                            (app.Submissions as Common.Core.Logic.SubmissionCollection).GetSubmission(submissionKey);

                        if (subResult != null)
                        {
                            // delete Submission 
                            subResult.DeleteDb();
                        }

                        // if zero submission found delete Application
                        if (app.Submissions.Count == 0)
                        {
                            // This step runs even when no submission with the given key was found,
                            // so an application that is already empty is deleted too.
                            app.DeleteDb();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and then swallowed. The method returns true in all
                // cases, so its result does not show whether anything was deleted.
                Log.Error(ex);
            }
            return true;
        }
    }
}
