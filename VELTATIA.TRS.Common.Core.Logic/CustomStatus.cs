/*
 * Wraps one custom status row as an object whose properties read and write a VelvovoCustomstatus
 * model directly. Every database call goes through a repository that is resolved lazily from an
 * injected factory and then kept. Lookups build fresh statuses through the injected
 * CreateCustomStatus factory and hand each one its model. Both factories must therefore be set
 * before any query or DB method runs.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A user-defined status (of submissions, comments, ...): one velvovo_customstatus row, grouped
    /// by its status type.
    /// </summary>
    public class CustomStatus : NameObject, ICustomStatus
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBCustomStatusRepository _dbCustomStatusRepository;

        /// <summary>
        /// Injected by Unity and excluded from JSON. It is called whenever the cached repository is
        /// still null, so a factory that returns null is called again on the next use.
        /// </summary>
        [Dependency, Newtonsoft.Json.JsonIgnore]
        public Func<IDBCustomStatusRepository> GetDBCustomStatusRepository { get; set; }

        /// <summary>
        /// Stays null until GetDBCustomStatusRepository is set, and every DB method and lookup
        /// below depends on it.
        /// </summary>
        protected IDBCustomStatusRepository DBCustomStatusRepository
        {
            get
            {
                if (_dbCustomStatusRepository == null && GetDBCustomStatusRepository != null)
                {
                    _dbCustomStatusRepository = GetDBCustomStatusRepository();
                }
                return _dbCustomStatusRepository;
            }
        }

        /// <summary>
        /// Factory of a new status for each row read
        /// </summary>
        [Dependency, Newtonsoft.Json.JsonIgnore]
        public Func<ICustomStatus> CreateCustomStatus { get; set; }

        /// <summary>
        /// Backing store of every property below; the lookups give each new status its model whole.
        /// </summary>
        public VelvovoCustomstatus DataModel { get; set; } = new VelvovoCustomstatus();

        public override long ID
        {
            get => DataModel.CustomStatusKey;
            set => DataModel.CustomStatusKey = value;
        }

        /// <summary>
        /// Same column as ID: both properties read and write CustomStatusKey.
        /// </summary>
        public long StatusKey
        {
            get => DataModel.CustomStatusKey;
            set => DataModel.CustomStatusKey = value;
        }

        public override string Name
        {
            get => DataModel.StatusName;
            set => DataModel.StatusName = value;
        }

        public string StatusType
        {
            get => DataModel.StatusType;
            set => DataModel.StatusType = value;
        }

        public bool IsSystem
        {
            // Any nonzero value reads as true, and the setter writes only 1 or 0.
            get => DataModel.IsSystem != 0;
            set => DataModel.IsSystem = value ? 1 : 0;
        }

        #region DB Methods

        /// <summary>
        /// Logs the error and returns null when the row does not convert, so a status built from
        /// such a row holds a null DataModel.
        /// </summary>
        public VelvovoCustomstatus Data2Object(DataRow row)
        {
            try
            {
                return row.ConvertToModel<VelvovoCustomstatus>();
            }
            catch (Exception ex)
            {
                Log.Error("Data2Object throws exception", ex);
                return null;
            }
        }

        public void InsertDb()
        {
            // AddNew returns a nullable key; when it returns null, ID becomes 0.
            ID = DBCustomStatusRepository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            DBCustomStatusRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            // Deletes by ID, which is the same key as StatusKey.
            DBCustomStatusRepository.Delete(ID);
        }

        #endregion

        /// <summary>
        /// The status with the given name and type, or null when there is none.
        /// </summary>
        public ICustomStatus GetCustomStatus(string statusName, string statusType)
        {
            // The model found is handed to a new status from the factory, so this instance's own
            // DataModel is left unchanged.
            VelvovoCustomstatus model = DBCustomStatusRepository.GetCustomStatus(statusName, statusType);
            if (model == null)
                return null;

            ICustomStatus status = CreateCustomStatus();
            status.DataModel = model;
            return status;
        }

        /// <summary>
        /// All statuses of a type, in the order the database gives them; never null.
        /// </summary>
        public CollectionBase GetCustomStatusCollection(string statusType)
        {
            CustomStatusCollection statuses = new CustomStatusCollection();
            DataSet ds = DBCustomStatusRepository.GetCustomstatusByStatusType(statusType);
            // A null DataSet, or one without tables, gives the empty collection. Otherwise only
            // the first table is read.
            if ((ds?.Tables.Count ?? 0) == 0)
                return statuses;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                ICustomStatus status = CreateCustomStatus();
                // Each new status converts its own row through Data2Object.
                status.DataModel = status.Data2Object(row);
                statuses.Add(status);
            }
            return statuses;
        }

        public bool StatusExists(string statusName, string statusType)
        {
            return DBCustomStatusRepository.IsCustomStatusExist(statusName, statusType);
        }

        public bool IsCustomStatusUsed(long customStatusKey)
        {
            return DBCustomStatusRepository.IsCustomStatusUsed(customStatusKey);
        }

        /// <summary>
        /// Statuses sort by name, ignoring case.
        /// </summary>
        public int CompareTo(object obj)
        {
            // An argument that is not a status compares as a null name, and string.Compare ranks
            // null first, so this status sorts after it. For example, "approved" against "Draft"
            // gives a negative result.
            return string.Compare(Name, (obj as ICustomStatus)?.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Drops both factories, but a repository already resolved stays cached in
        /// _dbCustomStatusRepository and is still used.
        /// </summary>
        public override void Dispose()
        {
            GetDBCustomStatusRepository = null;
            CreateCustomStatus = null;
        }
    }
}
