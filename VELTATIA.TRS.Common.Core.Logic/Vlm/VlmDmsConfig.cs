using System;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// A state the link manager keeps for a DMS document rendition (lm_dmsconfig): a named value set
    /// by an application and user, such as a lock on the document's bookmarks or links.
    /// </summary>
    [Serializable]
    public class VlmDmsConfig : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LmDmsconfig DataModel { get; set; } = new LmDmsconfig();

        [Dependency]
        public Func<IDBDmsConfigRepository> GetDBDmsConfigRepository { get; set; }

        [Dependency]
        public Func<IDmsDocument> GetDmsDocument { get; set; }

        [Dependency]
        public Func<VlmDmsConfig> CreateVcmDmsConfig { get; set; }

        [InjectionConstructor]
        public VlmDmsConfig()
        {
        }

        public override long ID
        {
            get => DataModel.Dmsconfigkey;
            set => DataModel.Dmsconfigkey = value;
        }

        public long DmsRenditionKey => DataModel.Dmsrenditionkey;
        public string ApplicationName => DataModel.Applicationname;
        public string UserID => DataModel.Userid;
        public string ValueName => DataModel.Valuename;
        public string StringValue => DataModel.Stringvalue;
        public DateTime ActionDate => DataModel.Actiondate;

        /// <summary>
        /// The value of the rendition of the DMS file's version with the content type; null when the
        /// file, version or rendition is not in the database, or the value is not set.
        /// </summary>
        public VlmDmsConfig GetDmsConfigStatus(string dms, string volume, string initialID, string version, string contentType, string valueName)
        {
            IDmsDocument document = GetDmsDocument().GetDmsDocumentByContent(dms, volume, initialID, true);
            IDmsVersion dmsVersion = document?.SelectSingleVersion(version);
            IDmsRendition rendition = (dmsVersion?.DmsRenditions as DmsRenditionCollection)?[contentType];
            if (rendition == null)
            {
                Log.DebugFormat("No rendition {0} of {1}/{2}/{3} version {4}", contentType, dms, volume, initialID, version);
                return null;
            }

            LmDmsconfig model = Find(rendition.ID, valueName);
            if (model == null)
                return null;

            VlmDmsConfig config = CreateVcmDmsConfig();
            config.DataModel = model;
            return config;
        }

        /// <summary>
        /// { true, rows } with the documents holding the lock, { false, null } when none does.
        /// </summary>
        public object[] GetDmsLockInfo(string valueName, LmDocumentLockType lockType)
        {
            DataSet ds = GetDBDmsConfigRepository().GetDmsLockInfo(valueName, lockType);
            if ((ds?.Tables.Count ?? 0) == 0 || ds.Tables[0].Rows.Count == 0)
                return new object[] { false, null };
            return new object[] { true, ds.Tables[0].Rows };
        }

        public bool IsExistDmsConfigInfo(long documentKey, string valueName)
        {
            return GetDBDmsConfigRepository().IsExistDmsConfigInfo(documentKey, valueName);
        }

        /// <summary>
        /// Stores the value for the rendition, stamped with the current time.
        /// </summary>
        public bool InsertDmsConfig(long documentKey, string applicationName, string userID, string valueName, string stringValue)
        {
            LmDmsconfig model = new LmDmsconfig
            {
                Dmsrenditionkey = documentKey,
                Applicationname = applicationName,
                Userid = userID,
                Valuename = valueName,
                Stringvalue = stringValue,
                Actiondate = DateTime.Now
            };
            return (GetDBDmsConfigRepository().AddNew(model) ?? 0) > 0;
        }

        /// <summary>
        /// Changes the stored value of the rendition; false when it has none.
        /// </summary>
        public bool UpdateDmsConfig(long documentKey, string applicationName, string userID, string valueName, string stringValue)
        {
            LmDmsconfig model = Find(documentKey, valueName);
            if (model == null)
                return false;

            model.Applicationname = applicationName;
            model.Userid = userID;
            model.Stringvalue = stringValue;
            model.Actiondate = DateTime.Now;
            GetDBDmsConfigRepository().Update(model);
            return true;
        }

        private LmDmsconfig Find(long dmsRenditionKey, string valueName)
        {
            DataSet ds = GetDBDmsConfigRepository().GetDmsConfigStatus(dmsRenditionKey, valueName);
            if ((ds?.Tables.Count ?? 0) == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            return ds.Tables[0].Rows[0].ConvertToModel<LmDmsconfig>();
        }

        public override void Dispose()
        {
            GetDBDmsConfigRepository = null;
            GetDmsDocument = null;
            CreateVcmDmsConfig = null;
        }
    }
}
