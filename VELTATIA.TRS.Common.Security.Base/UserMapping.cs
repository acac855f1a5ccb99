/*
 * Loads, stores and audits a user's credential mappings through an injected repository; each
 * mapping is a VelvovoUsermapping model holding an encrypted password. Lists are built from
 * repository data sets, and each row becomes a new mapping object. When a user has no mapping for
 * a location, the mappings of the user's groups are used instead, with each group password
 * decrypted and encrypted again for the user. InsertDb, UpdateDb and DeleteDb write through the
 * repository, then load the user record to choose a user or group audit entry.
 * UserMappingCollection is the typed list these methods return.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using System.Data.SqlClient;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.AuditTrail.Base;

namespace VELTATIA.TRS.Common.Security.Base
{
    public class UserMapping : IdObject, IUserMapping
    {
        private IUser _user;
        private IEncodeString _userPassword;

        public CryptographyAlgorithm EncryptionConfiguration
        {
            get
            {
                // Falls back to ENCODEDX when the setting does not parse as a
                // CryptographyAlgorithm; the setting is read again on each use.
                return Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm result) ? result : CryptographyAlgorithm.ENCODEDX;
            }
        }

        #region Unit Of Work Partner
        [Dependency()]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency()]
        public Func<IUserMapping> GetUserMapping { get; set; }

        /// <summary>
        /// Each call asks the injected factory for a mapping object, so every row gets its own
        /// instance.
        /// </summary>
        public IUserMapping CreateUserMapping()
        {
            return this.GetUserMapping();
        }
        #endregion

        [Dependency()]
        public Func<IDBUserMappingRepository> GetDBUserMappingRepository { get; set; }

        #region IUserMapping メンバ

        public VelvovoUsermapping DataModel { get; set; } = new VelvovoUsermapping();

        public UserMapping() : base()
        { }

        /// <summary>
        /// The ID lives in the model's key, so replacing DataModel also changes ID.
        /// </summary>
        public override long ID
        {
            get
            {
                return DataModel.UserMappingKey;
            }
            set
            {
                DataModel.UserMappingKey = value;
            }
        }

        public IEncodeString UserPassword
        {
            get
            {
                // Built once from the model's stored encrypted value, passing true as every call
                // with a stored value does, plus the user's name when a user is set. Later changes
                // to DataModel do not rebuild it.
                if (_userPassword == null)
                {
                    var cp = CryptographyProvider.InitializeFactories();

                    _userPassword = User == null ?
                        cp.ExecuteCreation(EncryptionConfiguration, DataModel.EncryptedPassword, true) :
                        cp.ExecuteCreation(EncryptionConfiguration, DataModel.EncryptedPassword, true, User.Name);
                }
                return _userPassword;
            }
            set
            {
                // Also writes the encrypted form into the model, so a null value throws.
                _userPassword = value;
                DataModel.EncryptedPassword = value.EncryptValue;
            }
        }

        public IUser User
        {
            get { return _user; }
            set
            {
                // Copies the user's ID into the model's UserKey, so value must not be null.
                _user = value;
                DataModel.UserKey = value.ID;
            }
        }

        public CollectionBase GetUserMappingList(IUser user)
        {
            var repository = this.GetDBUserMappingRepository.Invoke();
            var dataSet = repository.GetUserMappings(user.ID);
            UserMappingCollection collection = new UserMappingCollection();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // User is set before the model, so the key read from the row replaces the one the
                // User setter wrote. Data2Object runs on this instance and sets only this
                // instance's UserPassword; each rec builds its own password from its model on
                // first read.
                IUserMapping rec = CreateUserMapping();
                rec.User = user;
                rec.DataModel = this.Data2Object(row);
                collection.Add(rec);
            }
            return collection;
        }

        public CollectionBase GetUserMappingList(IUser user, string location)
        {
            var repository = this.GetDBUserMappingRepository.Invoke();
            var dataSet = repository.GetUserMappingsOnSpecificDMS(user.ID, location);

            UserMappingCollection collection = new UserMappingCollection();

            // Group mappings are used only when the user has no direct mapping for the location.
            // Rows from every group returned by GetRelations(false) are added, so several groups
            // can give several entries.
            if (dataSet.Tables[0].Rows.Count == 0)
            {
                if (user != null)
                {
                    foreach (IGroup rel in user.GetRelations(false))
                    {
                        var dataSetGroup = this.GetDBUserMappingRepository.Invoke().GetUserMappingsOnSpecificDMS(rel.ID, location);
                        GetUserMappingCollection(dataSetGroup, user, rel, ref collection);
                    }
                }
            }
            else
            {
                GetUserMappingCollection(dataSet, user, null, ref collection);
            }

            return collection;
        }

        /// <summary>
        /// A null group copies rows as stored, while a group causes each password to be encrypted
        /// again for the user; all rows are appended to ret.
        /// </summary>
        public void GetUserMappingCollection(DataSet ds, IUser user, IGroup g, ref UserMappingCollection ret)
        {
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IUserMapping rec = CreateUserMapping();
                rec.User = user;
                rec.DataModel = g == null ? this.Data2Object(row) : this.Data2ObjectGroup(row, user, g);
                ret.Add(rec);
            }
        }

        public void InsertDb()
        {
            // Stores the key returned by AddNew as this ID before auditing. _user must be set,
            // because it loads the record whose type picks the audit message.
            this.ID = GetDBUserMappingRepository.Invoke().AddNew(this.DataModel).Value;
            var user = _user.GetUser(DataModel.UserKey, false);
            // Records of type USER get the user-mapping message and any other type gets the group
            // credential message; both log the name, DMS and volume.
            if (user.DataModel.Type.Value == (int)ExpandedUserType.USER)
            {
                this.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(User.ID, (int)AuditTrailFunctionId.Security, "AuditTrail.User.UserMappingAdded.3", User.Name, DataModel.Dms, DataModel.Volume));
            }
            else
            {
                this.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(User.ID, (int)AuditTrailFunctionId.Security, "AuditTrail.Group.DmsCredentialAdded.3", User.Name, DataModel.Dms, DataModel.Volume));
            }

        }

        public void DeleteDb()
        {
            // Deletes by ID first, then audits with the values still held in the model.
            GetDBUserMappingRepository.Invoke().Delete(this.ID);

            var user = _user.GetUser(DataModel.UserKey, false);
            if (user.DataModel.Type.Value == (int)ExpandedUserType.USER)
            {
                this.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(User.ID, (int)AuditTrailFunctionId.Security, "AuditTrail.User.UserMappingRemoved.3", User.Name, DataModel.Dms, DataModel.Volume));
            }
            else
            {
                this.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(User.ID, (int)AuditTrailFunctionId.Security, "AuditTrail.Group.DmsCredentialRemoved.3", User.Name, DataModel.Dms, DataModel.Volume));
            }
        }

        public void UpdateDb()
        {
            // Writes the whole model, then audits the same way as InsertDb.
            this.GetDBUserMappingRepository.Invoke().Update(this.DataModel);
            var user = _user.GetUser(DataModel.UserKey, false);

            if (user.DataModel.Type.Value == (int)ExpandedUserType.USER)
            {
                this.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(User.ID, (int)AuditTrailFunctionId.Security, "AuditTrail.User.UserMappingModified.3", User.Name, DataModel.Dms, DataModel.Volume));
            }
            else
            {
                this.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(User.ID, (int)AuditTrailFunctionId.Security, "AuditTrail.Group.DmsCredentialModified.3", User.Name, DataModel.Dms, DataModel.Volume));
            }
        }

        public VelvovoUsermapping Data2Object(DataRow row)
        {
            // Sets this instance's UserPassword from the row's encrypted value; the returned model
            // keeps that value unchanged.
            var _data = row.ConvertToModel<VelvovoUsermapping>();
            var cp = CryptographyProvider.InitializeFactories();

            UserPassword = User == null ?
                cp.ExecuteCreation(EncryptionConfiguration, _data.EncryptedPassword, true) :
                cp.ExecuteCreation(EncryptionConfiguration, _data.EncryptedPassword, true, User.Name);
            return _data;
        }

        public VelvovoUsermapping Data2ObjectGroup(DataRow row, IUser user, IGroup group)
        {
            var _data = row.ConvertToModel<VelvovoUsermapping>();
            var cp = CryptographyProvider.InitializeFactories();

            // Decrypts the group's stored password with the group's name, then creates a new value
            // from the plain text with false and the user's name. The returned model holds this
            // user-bound encrypted form in place of the group's.
            IEncodeString userpass = cp.ExecuteCreation(EncryptionConfiguration, _data.EncryptedPassword, true, group.Name);
            String pass = userpass.DecryptValue;
            IEncodeString encuserpass = cp.ExecuteCreation(EncryptionConfiguration, pass, false, user.Name);

            UserPassword = encuserpass;

            _data.EncryptedPassword = encuserpass.EncryptValue;

            return _data;
        }

        #endregion
    }

    /// <summary>
    /// Typed list of mappings over CollectionBase; GetFirst and GetLast return null when it is
    /// empty.
    /// </summary>
    public class UserMappingCollection : CollectionBase
    {
        public IUserMapping this[int index]
        {
            get { return (IUserMapping)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IUserMapping value)
        {
            return List.Add(value);
        }

        public int IndexOf(IUserMapping value)
        {
            return List.IndexOf(value);
        }

        public IUserMapping GetFirst()
        {
            if (Count > 0) return this[0]; else return null;
        }

        public IUserMapping GetLast()
        {
            if (Count > 0) return this[Count - 1]; else return null;
        }

        public void Insert(int index, IUserMapping value)
        {
            List.Insert(index, value);
        }

        public void Remove(IUserMapping value)
        {
            List.Remove(value);
        }

        public bool Contains(IUserMapping value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// get with vol name
        /// </summary>
        public IUserMapping GetWithVolAndUserName(string driverName, string volName, string userName)
        {
            // Returns the first mapping whose DMS, volume and mapped user name all match exactly
            // and case-sensitively, or null if none does.
            foreach (IUserMapping record in this)
            {
                if (record.DataModel.Dms == driverName && record.DataModel.Volume == volName && record.DataModel.MappedUserName == userName)
                {
                    return record;
                }
            }
            return null;
        }

    }
}
