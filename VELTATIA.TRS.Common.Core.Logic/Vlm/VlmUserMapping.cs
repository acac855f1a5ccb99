using System;
using System.Collections;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// A DMS credential of a link manager account (velvovo_usermapping): the DMS user it logs in to a
    /// volume as, with the encrypted password.
    /// </summary>
    [Serializable]
    public class VlmUserMapping : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public VelvovoUsermapping DataModel { get; set; } = new VelvovoUsermapping();

        [Dependency]
        public Func<IDBUserMappingRepository> GetDBUserMappingRepository { get; set; }

        [Dependency]
        public Func<VlmUserMapping> CreateVcmUserMapping { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [InjectionConstructor]
        public VlmUserMapping()
        {
        }

        public override long ID
        {
            get => DataModel.UserMappingKey;
            set => DataModel.UserMappingKey = value;
        }

        public long UserKey => DataModel.UserKey;
        public string Dms => DataModel.Dms;
        public string Volume => DataModel.Volume;
        public string MappedUserName => DataModel.MappedUserName;
        public string EncryptedPassword => DataModel.EncryptedPassword;

        /// <summary>
        /// Stores a new mapping; audited for the acting user. False when nothing was stored.
        /// </summary>
        public bool InsertUserMappingInfoIntoDB(VelvovoUsermapping userMapping, IUser user)
        {
            long? key = GetDBUserMappingRepository().AddNew(userMapping);
            if ((key ?? 0) <= 0)
                return false;

            userMapping.UserMappingKey = key.Value;
            Audit(user, "AuditTrail.User.UserMappingAdded.3", userMapping);
            return true;
        }

        /// <summary>
        /// Stores the changed mapping; audited for the acting user.
        /// </summary>
        public bool UpdateUserMappingInfoIntoDB(VelvovoUsermapping userMapping, IUser user)
        {
            GetDBUserMappingRepository().Update(userMapping);
            Audit(user, "AuditTrail.User.UserMappingModified.3", userMapping);
            return true;
        }

        /// <summary>
        /// Removes the mapping when it belongs to the account; false when it does not or is gone.
        /// </summary>
        public bool DeleteUserMappingInfoIntoDB(long userMappingKey, long userKey)
        {
            IDBUserMappingRepository repository = GetDBUserMappingRepository();
            VelvovoUsermapping userMapping = repository.Find(userMappingKey);
            if (userMapping == null || userMapping.UserKey != userKey)
            {
                Log.WarnFormat("User mapping {0} of account {1} not found", userMappingKey, userKey);
                return false;
            }
            repository.Delete(userMappingKey);
            return true;
        }

        /// <summary>
        /// The mappings of an account, one VlmUserMapping each.
        /// </summary>
        public ArrayList GetUserMappingInfoIntoDB(long userKey)
        {
            ArrayList mappings = new ArrayList();
            DataSet ds = GetDBUserMappingRepository().GetUserMappings(userKey);
            if ((ds?.Tables.Count ?? 0) == 0)
                return mappings;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                VlmUserMapping mapping = CreateVcmUserMapping();
                mapping.DataModel = row.ConvertToModel<VelvovoUsermapping>();
                mappings.Add(mapping);
            }
            return mappings;
        }

        private void Audit(IUser user, string resourceId, VelvovoUsermapping userMapping)
        {
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(user.ID, (int)AuditTrailIdentifier.VLM, resourceId,
                user.Name, userMapping.Dms, userMapping.Volume));
        }

        public override void Dispose()
        {
            GetDBUserMappingRepository = null;
            CreateVcmUserMapping = null;
        }
    }
}
