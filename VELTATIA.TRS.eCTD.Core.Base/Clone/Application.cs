/*
 * Wraps an eCTD application handle for cloning work and adds submission lookup, permission checks
 * and privilege grants on top of ApplicationBase. Unity fills in the four factory delegates, and
 * every submission, permission and grant object is built through them, so they must be set before
 * any member uses them. Submissions are rebuilt from Handle.AllSubmissions on each access and are
 * not cached. The Permission object is built once from the configuration's user and regional
 * object and is kept until Dispose. Privilege cloning builds a permission for a source application
 * and grants it on this application's handle, then writes an audit-trail entry.
 */
using System;
using System.Collections;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Logging.LogEntry;
using Unity;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using IPermission = VELTATIA.TRS.eCTD.Core.Interface.IPermission;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.Core.Base.Clone
{
    public class Application : VELTATIA.TRS.eCTD.Core.Base.Agents.ApplicationBase, IApplication
    {
        #region Methods / Constructors and Initializers

        /// <summary>
        /// The base constructor stores the handle, name and settings; the settings object is later
        /// read back through ConfigurationSettings.
        /// </summary>
        public Application(IEctdApplication eCTDApplication, string applicationName, VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings configurationSettings)
            : base(eCTDApplication, applicationName, configurationSettings)
        { }
        #endregion

        #region Methods / Properties

        public virtual IConfigurationSettings ConfigurationSettings
        {
            get
            {
                // Returns null if the stored settings object does not implement the clone
                // IConfigurationSettings.
                return _configurationSettings as IConfigurationSettings;
            }
        }

        public override VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase[] Submissions
        {
            get
            {
                // Each access wraps every submission of the handle in a new object through
                // CreateSubmissionFunc, so callers receive fresh instances every time.
                return Handle.AllSubmissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>().Select(t => CreateSubmissionFunc(this, t)).ToArray();
            }
        }

        private IPermission _permission = null;

        /// <summary>
        /// Lazily built on first access from the handle, the configured user and the regional
        /// object for the handle's ID, then reused until Dispose clears it.
        /// </summary>
        public override IPermission Permission
        {
            get
            {
                if (_permission == null)
                {
                    IRegionalObject ro = ConfigurationSettings.GetRegionalObject(Handle.ID);

                    _permission = CreatePermissionFunc(Handle, ConfigurationSettings.User, ro);
                }
                return _permission;
            }
        }

        /// <summary>
        /// Disposes the current handle before taking the new one, so the old handle must not be
        /// used after this call.
        /// </summary>
        public virtual void Refresh(IEctdApplication ectdApplication)
        {
            _application.Dispose();
            _application = ectdApplication;
        }

        /// <summary>
        /// Compares sequences with SequenceNumber's equality rather than by reference, and returns
        /// the first match or null when none matches.
        /// </summary>
        public virtual ISubmission GetSubmission(VELTATIA.TRS.Common.Data.Interface.ISequenceNumber sequence)
        {
            ISubmission[] subs = Submissions as ISubmission[];
            for (int i = 0; i < subs.Length; i++)
            {
                SequenceNumber comparer = new SequenceNumber();
                if (comparer.Equals(subs[i].Sequence, sequence)) return subs[i];
            }
            return null;
        }

        /// <summary>
        /// When isExist is true nothing is granted or logged. Otherwise the user gets full
        /// permission only if the settings ask for it and the user may modify grants on the source
        /// application. In every other case the source permission is copied without the
        /// grant-modification privilege, so the user cannot pass rights on. The resulting
        /// privileges are granted on this application's handle, not the source's.
        /// </summary>
        public virtual void ClonePrivileges(IApplication scrApplication, IRegionalObject regionalObject, bool isExist)
        {
            if (isExist) return;

            IUser scrUser = ConfigurationSettings.User;

            IPermission scrPermission = CreatePermissionFunc(scrApplication.Handle, scrUser, regionalObject);

            bool canModifyPermissions = scrPermission.Handle.GetPrivilege(AccessPrivileges.ModifyGrantsPrivileges);

            if (ConfigurationSettings.FullPermissions && canModifyPermissions)
            {
                scrPermission = CreatePermission().GetFullPermission();
            }
            else
            {
                scrPermission.Handle.SetPrivilege(AccessPrivileges.ModifyGrantsPrivileges, false);
            }

            IGrantedEctdApplication grantedEctdApplication = CreateGrantedEctdApplicationFunc(Handle, scrPermission.Handle);
            grantedEctdApplication.Grant(scrUser);
            Settings.Logger.Log(scrUser, "AuditTrail.User.ApplicationPrivilegesModified.3", scrPermission.Type, scrUser.Name, Handle.Name);
        }

        /// <summary>
        /// Grants the full permission template on this application to the given user with no check
        /// of the caller's rights, then writes the same audit-trail entry that ClonePrivileges
        /// uses.
        /// </summary>
        public virtual void GrantFullPermission(IUser user)
        {
            IPermission scrFullPermission;
            scrFullPermission = CreatePermission().GetFullPermission();

            IGrantedEctdApplication dstGrantedApplicationAcct = CreateGrantedEctdApplicationFunc(this.Handle, scrFullPermission.Handle);
            dstGrantedApplicationAcct.Grant(user);
            Settings.Logger.Log(user, "AuditTrail.User.ApplicationPrivilegesModified.3", scrFullPermission.Type, user.Name, Handle.Name);
        }

        [Dependency]
        public Func<IApplication, VELTATIA.TRS.Common.Core.Interface.ISubmission, ISubmission> CreateSubmissionFunc { get; set; }

        [Dependency]
        public Func<IPermission> CreatePermission { get; set; }

        [Dependency]
        public Func<IEctdApplication, IUser, IRegionalObject, VELTATIA.TRS.eCTD.Core.Interface.IPermission> CreatePermissionFunc { get; set; }

        [Dependency]
        public Func<IEctdApplication, IPrivileges, IGrantedEctdApplication> CreateGrantedEctdApplicationFunc { get; set; }

        /// <summary>
        /// Gets all the previous submissions in order to the given sequence
        /// </summary>
        public virtual ISubmission[] GetPreviousSubmissions(int sequence)
        {
            // Returns null when the sequence does not exist, and an empty array when it has no
            // predecessors.
            VELTATIA.TRS.Common.Core.Interface.ISubmission sub = Handle.GetSubmission(sequence);
            if (sub == null)
            {
                return null;
            }
            VELTATIA.TRS.Common.Core.Interface.ISubmission previous = sub.Previous;
            ArrayList array = new ArrayList();
            while (previous != null)
            {
                // Inserting at index 0 while walking back puts the oldest submission first: for
                // sequence 3 with chain 3→2→1, the list becomes [2] and then [1, 2]. The requested
                // submission itself is left out.
                array.Insert(0, CreateSubmissionFunc(this, previous));
                previous = previous.Previous;
            }
            return (ISubmission[])array.ToArray(typeof(ISubmission));
        }

        public virtual ISubmission OpenSubmission(long submissionId)
        {
            if (Handle == null)
            {
                return null;
            }
            // Matches on the database ID, not the sequence number, and returns null when no
            // submission has that ID.
            VELTATIA.TRS.Common.Core.Interface.ISubmission sub = Handle.AllSubmissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>().FirstOrDefault(s => s.ID == submissionId);
            if (sub == null)
            {
                return null;
            }
            return CreateSubmissionFunc(this, sub);
        }

        public virtual bool HasClonePrivileges()
        {
            // Either the ModifySubmissions or the ModifyGrantsPrivileges privilege is enough; this
            // reads the lazily built Permission.
            return Permission.Handle.GetPrivilege(AccessPrivileges.ModifySubmissions)
                    || Permission.Handle.GetPrivilege(AccessPrivileges.ModifyGrantsPrivileges);
        }

        public override void Dispose()
        {
            // Clearing the cached permission and the factories means this object must not be used
            // after disposal.
            _permission = null;
            CreateSubmissionFunc = null;
            CreatePermission = null;
            CreatePermissionFunc = null;
            CreateGrantedEctdApplicationFunc = null;
            base.Dispose();
        }
        #endregion

        #region Members / Member Variables

        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(VELTATIA.TRS.eCTD.Core.Base.Clone.Application));

        #endregion
    }
}
