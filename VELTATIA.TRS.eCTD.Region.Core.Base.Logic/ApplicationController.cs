/*
 * Tracks the one currently open eCTD application and tells listeners when it opens, updates,
 * closes, or has a folder changed. Each public OpenApplication overload passes its argument
 * through the shared static delegate to OpenApplicationAtOnce. That method turns the argument into
 * an application ID and checks it against the held application. It then either reopens the same
 * application and raises ApplicationUpdated, or closes the old one and opens the new one. The
 * closing step raises ApplicationClosing, disposes the old object and raises ApplicationClosed,
 * and the opening step raises ApplicationOpened.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using System;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class ApplicationController
    {
        /// <summary>
        /// Logger named after the declaring type, used by the database timer around each open.
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void ApplicationOpenDelegate(object app);

        /// <summary>
        /// Static, so every instance's OpenApplication calls go to whatever handler was assigned
        /// last, normally the most recently constructed controller.
        /// </summary>
        public static ApplicationOpenDelegate ApplicationOpenDelegator;
        private IEctdApplication _ectdApplication;

        /// <summary>
        /// Unity-injected factory; each call gives an application object used to look up and open
        /// applications.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationUnity { get; set; }

        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        public IEctdApplication EctdApplicationObject
        {
            get
            {
                return _ectdApplication;
            }

            set
            {
                _ectdApplication = value;
            }
        }

        public ApplicationController()
        {
            // Overwrites the shared delegate, replacing any handler set by an earlier controller.
            ApplicationOpenDelegator = new ApplicationOpenDelegate(this.OpenApplicationAtOnce);
        }

        public void OpenApplication(long appID)
        {
            ApplicationOpenDelegator(appID);
        }

        public void OpenApplication(string appname)
        {
            ApplicationOpenDelegator(appname);
        }

        public void OpenApplication(IEctdApplication eApp)
        {
            ApplicationOpenDelegator(eApp);
        }

        public event EventHandler ApplicationOpened = null;
        public event EventHandler ApplicationClosing = null;
        public event EventHandler ApplicationClosed = null;
        public event EventHandler ApplicationUpdated = null;
        public event EventHandler FolderUpdated = null;

        /// <summary>
        /// Returns -1 when the argument cannot be resolved: a name with no matching application, or
        /// any type other than IEctdApplication, string or long. A boxed int 42 is not long, so it
        /// gives -1, while 42L gives 42.
        /// </summary>
        public long GetAppID(object appObject)
        {
            if (appObject is IEctdApplication)
                return ((IEctdApplication)appObject).ID;

            if (appObject is string)
            {
                IEctdApplication ectdApp = GetEctdApplicationUnity();
                IEctdApplication eApp = ectdApp.GetApplication((string)appObject);
                if (eApp != null)
                    return eApp.ID;
            }
            else if (appObject is long)
            {
                return Convert.ToInt64(appObject);
            }
            return -1L;
        }

        public int GetNumOfSubmission(long appid)
        {
            return GetDBSubmissionRepository().GetSubmissionsbyApplicationkeyToList(appid).Count();
        }

        public void OpenApplicationAtOnce(object appObject)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "OpenApplicationAtOnce"))
            {
                long appid = GetAppID(appObject);
                // An unresolved argument leaves the current application open and raises no events.
                if (appid < 0)
                {
                    return;
                }

                // Counts as the same only if the ID matches and the in-memory submission count
                // equals the database count. For example, app 7 held with 3 submissions while the
                // database has 4 is closed and reopened.
                bool isSameApplication = (EctdApplicationObject != null && EctdApplicationObject.ID == appid
                    && EctdApplicationObject.Submissions.Count == GetNumOfSubmission(appid));
                if (isSameApplication)
                {
                    // Reopened even when it is the same, so the held object reflects current data;
                    // listeners get ApplicationUpdated rather than ApplicationOpened.
                    EctdApplicationObject = (GetEctdApplicationUnity()).Open(appid, false);
                    UpdateApplication();
                }
                else
                {
                    // Closing first lets the Closing and Closed handlers run while the old
                    // application is still the one being replaced.
                    CloseApplication();
                    EctdApplicationObject = (GetEctdApplicationUnity()).Open(appid, false);
                    OpenApplication();
                }
            }
        }

        public void CloseApplication()
        {
            if (EctdApplicationObject == null || !EctdApplicationObject.IsOpen())
                return;
            if (ApplicationClosing != null)
                ApplicationClosing(null, null);
            // Disposal happens between the two events, so Closed handlers find
            // EctdApplicationObject already null.
            _ectdApplication.Dispose();
            _ectdApplication = null;
            if (ApplicationClosed != null)
                ApplicationClosed(null, null);
        }

        public void UpdateApplication()
        {
            if (EctdApplicationObject == null || !EctdApplicationObject.IsOpen())
                return;
            if (ApplicationUpdated != null)
                ApplicationUpdated(null, null);
        }

        public void OpenApplication()
        {
            // ApplicationOpened is raised only if the newly opened object reports itself open.
            if (EctdApplicationObject == null || !EctdApplicationObject.IsOpen())
            {

            }
            else if (ApplicationOpened != null)
            {
                ApplicationOpened(null, null);

            }
        }

        /// <summary>
        /// Handlers receive the node as sender and null event arguments.
        /// </summary>
        public void UpdateFolder(object node)
        {
            if (EctdApplicationObject == null || !EctdApplicationObject.IsOpen())
                return;
            if (FolderUpdated != null)
                FolderUpdated(node, null);
        }
    }
}
