/*
 * Abstract base for the objects that create applications and submissions. It gives derived classes
 * a lazily resolved service helper and node group repository, plus injected factories for
 * publications and submissions. All three creation methods throw NotImplementedException unless a
 * derived class overrides them.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public abstract class Creation : ICreation
    {
        private IServiceHelper _serviceHelper;

        private IDBNodeGroupRepository _dbNodeGroupRepository;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Calls the factory once and caches the result; returns null if no factory was injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IDBNodeGroupRepository> GetDBNodeGroupRepository { get; set; }
        /// <summary>
        /// Public, unlike the service helper, and cached after the first factory call.
        /// </summary>
        public IDBNodeGroupRepository DBNodeGroupRepository
        {
            get
            {
                if (_dbNodeGroupRepository == null && GetDBNodeGroupRepository != null)
                {
                    _dbNodeGroupRepository = GetDBNodeGroupRepository();
                }
                return _dbNodeGroupRepository;
            }
        }

        [Dependency]
        public Func<IPublication> PublicationInstance { get; set; }
        /// <summary>
        /// Factory that builds a submission from creation settings, for use by derived classes.
        /// </summary>
        [Dependency]
        public Func<ICreateSubmissionInfo, ISubmission> SubmissionInstance { get; set; }

        public virtual IApplication CreateApplication(ICreateApplicationInfo createApplicationInfo)
        {
            throw new NotImplementedException();
        }

        public virtual ISubmission CreateSubmission(ICreateSubmissionInfo createSubmissionInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The publicationInfo list is untyped; what it must contain is decided by the overriding
        /// class.
        /// </summary>
        public virtual ISubmission CreateSubmissionFromPublication(ICreateSubmissionInfo createSubmissionInfo, ArrayList publicationInfo)
        {
            throw new NotImplementedException();
        }
    }
}
