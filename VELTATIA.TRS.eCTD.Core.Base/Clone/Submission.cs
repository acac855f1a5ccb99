/*
 * Represents a clone-side submission that wraps a core submission handle. Unity injects the
 * factories for submissions, leaves, permissions and granted submissions as delegates. The
 * database leaf repository is fetched on first use. Settings come from the owning application and
 * are cast to the clone settings type. The privilege methods build a permission from a submission,
 * a user and the regional object that the settings hold for the application id, then grant it
 * through a granted-submission object. Dispose clears the delegates and disposes the handle.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base.Clone
{
    using VELTATIA.TRS.eCTD.Core.Interface.Clone;

    public class Submission : SubmissionBase, ISubmission
    {
        private IDBLeafNodeRepository _dbLeafNodeRepository;

        [Dependency]
        public Func<IApplication, VELTATIA.TRS.Common.Core.Interface.ISubmission, ISubmission> CreateSubmissionFunc { get; set; }

        [Dependency]
        public Func<ILeaf> CloneLeafObject { get; set; }

        [Dependency]
        public Func<IPermission> CreatePermission { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.ISubmission, IUser, IRegionalObject, IPermission> CreatePermissionFromSubmission { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.ISubmission, IPrivileges, VELTATIA.TRS.Common.Core.Interface.IGrantedSubmission> CreateGrantedSubmissionFunc { get; set; }
        
        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        /// <summary>
        /// The first read calls the injected factory and caches the result. The value stays null
        /// while no factory is injected.
        /// </summary>
        protected IDBLeafNodeRepository DBLeafNodeRepository
        {
            get
            {
                if (_dbLeafNodeRepository == null && GetDBLeafNodeRepository != null)
                {
                    _dbLeafNodeRepository = GetDBLeafNodeRepository();
                }
                return _dbLeafNodeRepository;
            }
        }

        /// <summary>
        /// Taken from Application.Settings on first read. The cast yields null when those settings
        /// are not clone settings.
        /// </summary>
        public IConfigurationSettings ConfigurationSettings
        {
            get
            {
                if (_configurationSettings == null)
                {
                    _configurationSettings = Application.Settings;
                }
                return _configurationSettings as IConfigurationSettings;
            }
        }

        /// <summary>
        /// Returns null when the application is not a clone IApplication.
        /// </summary>
        public IApplication CloneApplication
        {
            get
            {
                return Application as IApplication;
            }
            set
            {
                Application = value;
            }
        }

        [InjectionConstructor]
        public Submission()
            : base()
        {
        }

        public Submission(VELTATIA.TRS.Common.Core.Interface.ISubmission coreRegionSubmission)
        {
        }
        
        public Submission(IApplication application, VELTATIA.TRS.Common.Core.Interface.ISubmission submission)
            : base(application, submission)
        {
        }

        private ArrayList _leafLifecycleOriginList = null;

        /// <summary>
        /// Walks the Previous links starting from the handle's predecessor and inserts each one at
        /// the front, so the array runs oldest first. For example, with current 3 and chain
        /// 3→2→1→0, the result is [0, 1, 2]. The current submission is excluded. The result is null
        /// without a handle and empty when there is no predecessor.
        /// </summary>
        public virtual ISubmission[] PreviousSubmissions
        {
            get
            {
                var handle = Handle;
                if (handle == null)
                {
                    return null;
                }
                var submission = handle.Previous;
                var submissionlist = new ArrayList();
                while (submission != null)
                {
                    submissionlist.Insert(0, CreateSubmissionFunc(Application as IApplication, submission));
                    submission = submission.Previous; 
                }
                
                return submissionlist.ToArray(typeof(ISubmission)) as ISubmission[];
            }
        }

        public virtual ISubmission CopyTo(IApplication application, ICopyLinkInfos copyLinkInfos)
        {
            throw new NotImplementedException();
        }

        public virtual bool IsEligibleToClone()
        {
            return true;
        }

        /// <summary>
        /// Starts from the source submission's permission for the configured user. With
        /// FullPermissions on and Clone granted on the source, it switches to full permission but
        /// clears Clone unless the application itself grants Clone. Otherwise Clone is cleared from
        /// the source permission. For example, with FullPermissions off the copied privileges
        /// always lack Clone.
        /// </summary>
        public virtual void ClonePrivileges(ISubmission source)
        {
            var regionalObject = ConfigurationSettings.GetRegionalObject(Application.ID);
            var permissionFromSubmission = CreatePermissionFromSubmission(source.Handle, ConfigurationSettings.User, regionalObject);
            var cloneRW = permissionFromSubmission.Handle.GetPrivilege(AccessPrivileges.Clone);

            // The submission has clone privileges.
            if (ConfigurationSettings.FullPermissions && cloneRW)
            {
                permissionFromSubmission = CreatePermission().GetFullPermission();
                if (!Application.Permission.Handle.GetPrivilege(AccessPrivileges.Clone))
                {
                    permissionFromSubmission.Handle.SetPrivilege(AccessPrivileges.Clone, false);
                }
            }
            else
            {
                permissionFromSubmission.Handle.SetPrivilege(AccessPrivileges.Clone, false);
            }

            // No grant is made when the result matches the application-level permission.
            if (permissionFromSubmission.Equals(Application.Permission))
            {
                return;
            }

            var submissionGranted = CreateGrantedSubmissionFunc(Handle, permissionFromSubmission.Handle);
            submissionGranted.Grant(ConfigurationSettings.User);
        }

        public virtual void GrantFullPermission(IUser user)
        {
            var permission = CreatePermission().GetFullPermission();
            var submissionGranted = CreateGrantedSubmissionFunc(Handle, permission.Handle);
            submissionGranted.Grant(user);
        }

        /// <summary>
        /// Either the Modify or the Clone privilege is enough.
        /// </summary>
        public virtual bool HasClonePrivilege(IUser user)
        {
            var regionalObject = ConfigurationSettings.GetRegionalObject(Application.ID);
            var permission = CreatePermissionFromSubmission(Handle, user, regionalObject);
            return permission.Handle.GetPrivilege(AccessPrivileges.Modify) ||
                   permission.Handle.GetPrivilege(AccessPrivileges.Clone);
        }

        /// <summary>
        /// Refreshes the application, then looks the submission up again by its sequence number
        /// padded to four digits (12 becomes "0012") and replaces Handle with the handle found.
        /// </summary>
        public virtual void Refresh(IEctdApplication ectdApplication)
        {
            CloneApplication.Refresh(ectdApplication);
            var sn = new SequenceNumber(Handle.SequenceNumber.ToString("0000"));
            var applicationBase = CloneApplication.GetSubmission(sn);
            Handle = applicationBase.Handle;
        }

        /// <summary>
        /// Loaded once from the repository by application id and submission id. A null result is
        /// not cached, so the query runs again on the next read.
        /// </summary>
        public virtual ArrayList LeafLifecycleOriginList 
        {
            get 
            {
                if (_leafLifecycleOriginList == null)
                {
                    _leafLifecycleOriginList = DBLeafNodeRepository.GetLifecycleOrigin
                                    (Handle.Application.ID, this.ID);
                }
                return _leafLifecycleOriginList;  
            } 
        }

        public virtual string DefaultCopyFolder
        {
            set { Handle.DefaultCopyFolder = value; }
        }
        
        /// <summary>
        /// Builds a new wrapper for each leaf on every read; nothing is cached.
        /// </summary>
        public virtual ILeaf[] Leaves
        {
            get
            {
                var leaves = Handle.Leaves;
                // Convert ILeafObject to ILeaf
                var data = new ArrayList(leaves.Count);
                foreach (VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf in leaves)
                {
                    var clonedLeaf = CloneLeafObject();
                    clonedLeaf.InitializeData(this, leaf);
                    data.Add(clonedLeaf);
                }
                return data.Cast<ILeaf>().ToArray();
            }
        }

        /// <summary>
        /// Returns null when there are no leaves. Otherwise it keeps SubmissionTransfer and
        /// LeafObject leaves, which can give an empty array. Leaves is evaluated up to three times
        /// here, and each evaluation rebuilds the array.
        /// </summary>
        public virtual ILeaf[] ElnerenLeaves
        {
            get
            {
                if (Leaves != null && Leaves.Length > 0)
                {
                    return Leaves.Where(t => t.Handle.LeafType == LeafType.SubmissionTransfer ||
                        t.Handle.LeafType == LeafType.LeafObject).ToArray();
                }
                else return null;
            }
        }
        
        public override void Dispose()
        {
            CreateSubmissionFunc = null;
            CloneLeafObject = null;
            CreatePermission = null;
            // Exceptions from clearing the application or disposing the handle are written to the
            // console. Disposal then continues, so the remaining delegates are still cleared and
            // base.Dispose still runs.
            try
            {
                CloneApplication = null;
                Handle.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            CreatePermissionFromSubmission = null;
            CreateGrantedSubmissionFunc = null;
            
            _dbLeafNodeRepository = null;
            GetDBLeafNodeRepository = null;

            base.Dispose();
        }
    }
}
