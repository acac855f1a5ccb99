using System;
using Unity;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using SubmissionActivityEntity = VELTATIA.TRS.Common.Data.Domain.SubmissionActivity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// SubmissionActivity Class
    /// </summary>
    public partial class SubmissionActivity : NameObject, ISubmissionActivity
    {

        #region Private

        // The _db submission activity repository
        private IDBSubmissionActivityRepository _dbSubmissionActivityRepository;

        // The _db idb submission activity repository repository
        private IDBSubmissionActivityRepository _dbIDBSubmissionActivityRepositoryRepository;

        #endregion Private

        #region Dependancy Injection

        /// <summary>
        /// Gets or sets the get service helper.
        /// </summary>
        /// <value>
        /// The get service helper.
        /// </value>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Gets or sets the get db submission activity repository.
        /// </summary>
        /// <value>
        /// The get db submission activity repository.
        /// </value>
        [Dependency]
        public Func<IDBSubmissionActivityRepository> GetDBSubmissionActivityRepository { get; set; }

        /// <summary>
        /// Gets the db submission activity repository.
        /// </summary>
        /// <value>
        /// The db submission activity repository.
        /// </value>
        protected IDBSubmissionActivityRepository DBSubmissionActivityRepository
        {
            get
            {
                // The repository is resolved once on first use and cached. Without an injected
                // factory it returns null, and the repository calls below throw
                // NullReferenceException.
                if (_dbSubmissionActivityRepository == null && GetDBSubmissionActivityRepository != null)
                {
                    _dbSubmissionActivityRepository = GetDBSubmissionActivityRepository();
                }
                return _dbSubmissionActivityRepository;
            }
        }

        [Dependency]
        public Func<IDBSubmissionActivityRepository> GetIDBSubmissionActivityRepositoryRepository { get; set; }
        protected IDBSubmissionActivityRepository DBIDBSubmissionActivityRepositoryRepository
        {
            get
            {
                if (_dbIDBSubmissionActivityRepositoryRepository == null && GetIDBSubmissionActivityRepositoryRepository != null)
                {
                    _dbIDBSubmissionActivityRepositoryRepository = GetIDBSubmissionActivityRepositoryRepository();
                }
                return _dbIDBSubmissionActivityRepositoryRepository;
            }
        }
        /// <summary>
        /// Gets or sets the create submission activity.
        /// </summary>
        /// <value>
        /// The create submission activity.
        /// </value>
        [Dependency]
        public Func<ISubmissionActivity> CreateSubmissionActivity { get; set; }
        #endregion Dependancy Injection
        /// <summary>
        /// Gets or sets the submission key.
        /// </summary>
        /// <value>
        /// The submission key.
        /// </value>
        public virtual long SubmissionKey { get { return DataModel.SubmissionKey; } set { DataModel.SubmissionKey = value; } }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public virtual string UserName { get { return DataModel.UserName; } set { DataModel.UserName = value; } }

        /// <summary>
        /// Gets or sets the last activity date.
        /// </summary>
        /// <value>
        /// The last activity date.
        /// </value>
        public virtual DateTime LastActivityDate { get { return DataModel.LastActivityDate; } set { DataModel.LastActivityDate = value; } }

        /// <summary>
        /// Gets or sets the name of the displayed.
        /// </summary>
        /// <value>
        /// The name of the displayed.
        /// </value>
        public virtual string DisplayedName { get { return DataModel.DisplayedName; } set { DataModel.DisplayedName = value; } }

        /// <summary>
        /// Gets or sets the data model.
        /// </summary>
        public SubmissionActivityEntity DataModel { get; set; }

        /// <summary>
        /// Inserts the submission activity.
        /// </summary>
        /// <param name="submissionkey">The submissionkey.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public string AddNewSubmissionActivity(long submissionkey, string userName)
        {
            // Builds a new entity stamped with the current local time and hands it to the
            // repository. DataModel on this object is neither read nor changed.
            var submissionActivity = new SubmissionActivityEntity();
            submissionActivity.SubmissionKey = submissionkey;
            submissionActivity.UserName = userName;
            submissionActivity.LastActivityDate = DateTime.Now;
            return DBSubmissionActivityRepository.AddNewSubmissionActivity(submissionActivity); 
        }
        #region IWCFObject Implementations

        /// <summary>
        /// Deletes the submission activity.
        /// </summary>
        /// <param name="submissionkey">The submissionkey.</param>
        /// <param name="userName">Name of the user.</param>
        public long? DeleteSubmissionActivity(long submissionkey, string userName)
        {
            // All three fields are filled exactly as for the insert, the local time included.
            var submissionActivity = new SubmissionActivityEntity();
            submissionActivity.SubmissionKey = submissionkey;
            submissionActivity.UserName = userName;
            submissionActivity.LastActivityDate = DateTime.Now;
            return DBSubmissionActivityRepository.DeleteSubmissionActivity(submissionActivity);            
        }

        /// <summary>
        /// Gets the submission activity.
        /// </summary>
        /// <param name="submissionKey">The submission key.</param>
        /// <returns></returns>
        public DataSet GetSubmissionActivity(long submissionKey)
        {
            // The DataSet is returned straight from the repository, unchanged.
            DataSet activityDataSet = DBSubmissionActivityRepository.GetSubmissionActivity(submissionKey);

            return activityDataSet;
        }

        /// <summary>
        /// Updates the submission activity.
        /// </summary>
        /// <param name="submissionkey">The submissionkey.</param>
        /// <param name="userName">Name of the user.</param>
        public long? UpdateSubmissionActivity(long submissionkey, string userName)
        {
            // The entity carries the current local time, so each update stamps a new
            // LastActivityDate for this user and submission.
            var submissionActivity = new SubmissionActivityEntity();
            submissionActivity.SubmissionKey = submissionkey;
            submissionActivity.UserName = userName;
            submissionActivity.LastActivityDate = DateTime.Now;
            return DBSubmissionActivityRepository.UpdateSubmissionActivity(submissionActivity);
        }

        #endregion IWCFObject Implementations
    }
}
