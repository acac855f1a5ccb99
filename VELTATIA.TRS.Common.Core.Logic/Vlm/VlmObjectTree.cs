/*
 * Wraps one row of the OBJECTTREE table, a link from a parent key to a child key, holding every
 * persisted value in DataModel and saving it through a repository from an injected factory. The
 * instance properties read and write DataModel directly, so setting ID before DeleteDb decides
 * which row is deleted. The public insert, remove and load operations do their work on fresh
 * instances from CreateVcmObjectTree, so the caller's own DataModel is left alone. Link inserts
 * through InsertObjectTreeToDB and removals through RemoveObjectItem each write a pair of audit
 * entries, one against the parent key and one against the child key. The query helpers copy
 * repository results into ArrayLists of longs or of newly loaded instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// Summary description for VlmObjectTree.
    /// </summary>
    [Serializable]
    public class VlmObjectTree : NameObject, IDbObject, IWCFObject<VelvovoObjecttree>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private const string _sqlTable = "OBJECTTREE";

        private string _Info;

        private string _CurUserName;
        /// <summary>
        /// Backing store for every persisted column; ID and the key, type, status and Info
        /// properties are views onto it, so replacing this object changes all of them at once.
        /// </summary>
        public VelvovoObjecttree DataModel { get; set; } = new VelvovoObjecttree();

        [InjectionConstructor()]
        public VlmObjectTree()
        {
            _Info = string.Empty;
            Name = string.Empty;
            _CurUserName = string.Empty;
        }

        #region [Properties]	
		
        public string sqlTable
        {
            get
            {
                return _sqlTable;
            }
        }

        /// <summary>
        /// ID maps to the model's ObjectKey, the row's own key, so InsertDb and UpdateDb overwrite
        /// it with the key the repository returns.
        /// </summary>
        public override long ID
        {
            get
            {
                return DataModel.ObjectKey;
            }

            set
            {
                DataModel.ObjectKey = value;
            }
        }

        /// <summary>
        /// The getter reads ParentKey.Value from the model, so the model must already hold a parent
        /// key; ParentType, ChildKey, ChildType and ObjectStatus below follow the same rule.
        /// </summary>
        public long ParentKey
        {
            get
            {
                return DataModel.ParentKey.Value;
            }

            set
            {
                DataModel.ParentKey = value;
            }
        }

        public long ParentType
        {
            get
            {
                return DataModel.ParentType.Value;
            }

            set
            {
                DataModel.ParentType = value;
            }
        }

        public long ChildKey
        {
            get
            {
                return DataModel.ChildKey.Value;
            }

            set
            {
                DataModel.ChildKey = value;
            }
        }

        public long ChildType
        {
            get
            {
                return DataModel.ChildType.Value;
            }

            set
            {
                DataModel.ChildType = value;
            }
        }

        public int ObjectStatus
        {
            get
            {
                return DataModel.ObjectStatus.Value;
            }

            set
            {
                DataModel.ObjectStatus = value;
            }
        }

        public string Info
        {
            get
            {
                return DataModel.Info;
            }

            set
            {
                DataModel.Info = value;
            }
        }

        /// <summary>
        /// ParentName is not part of DataModel and is not persisted; it only feeds the audit text
        /// written by InsertObjectTreeInfo.
        /// </summary>
        public string ParentName { get; set; }

        public string CurUserName { get; set; }

        /// <summary>
        /// Injected factories are called on each use; CreateVcmObjectTree supplies the separate
        /// instances that the insert, remove and load operations work on.
        /// </summary>
        [Dependency()]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency()]
        public Func<VlmObjectTree> CreateVcmObjectTree { get; set; }

        [Dependency()]
        public Func<IDBObjectTreeRepository> GetDBObjectTreeRepository { get; set; }

        [Dependency()]
        public Func<VlmUser> CreateVcmUser { get; set; }

        #endregion

        /// <summary>
        /// Sends the current DataModel to the repository and stores the returned key as ID; the
        /// repository must return a key, because .Value is read from it.
        /// </summary>
        public void InsertDb()
        {
           ID =  GetDBObjectTreeRepository().AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
            // Deletes by DataModel.ObjectKey, so ID must be set first, as RemoveObjectTree does.
            GetDBObjectTreeRepository().Delete(DataModel.ObjectKey);
        }

        public void UpdateDb()
        {
            // Like InsertDb, the key the repository returns is written back into ID, and through
            // it into the model.
            ID = GetDBObjectTreeRepository().Update(DataModel).Value;
        }

        public void Db2Object(DataRow row)
        {
            // Every column except INFO goes through Convert.ToInt64 or ToInt32, which throw on
            // DBNull, so callers must skip rows with missing keys, as GetAllObjectInfoFromDB does
            // for PARENTKEY; Convert.ToString turns a DBNull INFO into an empty string.
            ID = Convert.ToInt64(row["OBJECTKEY"]);
            ParentKey = Convert.ToInt64(row["PARENTKEY"]);
            ParentType = Convert.ToInt64(row["PARENTTYPE"]);
            ChildKey = Convert.ToInt64(row["CHILDKEY"]);
            ChildType = Convert.ToInt64(row["CHILDTYPE"]);
            ObjectStatus = Convert.ToInt32(row["OBJECTSTATUS"]);
            Info = Convert.ToString(row["INFO"]);
        }

        public Hashtable Object2Db()
        {
            // The keys match the column names Db2Object reads, so the two methods map one row in
            // opposite directions.
            Hashtable hashTable = new Hashtable();
            hashTable["OBJECTKEY"] = ID;
            hashTable["PARENTKEY"] = ParentKey;
            hashTable["PARENTTYPE"] = ParentType;
            hashTable["CHILDKEY"] = ChildKey;
            hashTable["CHILDTYPE"] = ChildType;
            hashTable["OBJECTSTATUS"] = ObjectStatus;
            hashTable["INFO"] = Info;

            return hashTable;
        }

        /// <summary>
        /// Insert Object tree infomation into Object Tree table
        /// </summary>
        /// <param name="objTree"></param>
        /// <param name="parentName"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        private bool InsertObjectTreeInfo(VelvovoObjecttree objTree, string parentName, string childName)
        {
            // Returns false instead of throwing: any failure in the insert or in either audit call
            // is logged and swallowed, so an audit failure after a successful insert reports false
            // even though the row is written.
            bool result = false;

            try
            {
                // The model must be in place before InsertDb, which sends it to the repository;
                // the audit entries then take ParentKey and ChildKey from it and their text from
                // the two names set next.
                DataModel = objTree;
                Name = childName;
                ParentName = parentName;

                InsertDb();

                // GROUP USER ADDED
                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(ParentKey, (int)HistoryObjectTypes.AUTH_GROUP, "AuditTrail.Group.UserAdded.2", new string[] {Name, ParentName}));
                // USER ADDED TO GROUP
                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(ChildKey, (int)HistoryObjectTypes.AUTH_GROUP, "AuditTrail.User.AddedToGroup.2", new string[] { Name, ParentName }));
                
                result = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return result;
        }

        public bool InsertObjectTreeToDB(VelvovoObjecttree pObjectInfo, string parentName, string childName)
        {
            // A new instance carries the insert, so this object's DataModel, Name and ParentName
            // stay as they were; only the new instance receives the logged-in user's name.
            var vcmObjectTree = CreateVcmObjectTree();
            vcmObjectTree.CurUserName = GetServiceHelper().LoginService.User.Name;
            if(!vcmObjectTree.InsertObjectTreeInfo(pObjectInfo, parentName, childName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the repository's child keys for nParentKey into an ArrayList of boxed longs; an
        /// empty result gives an empty list.
        /// </summary>
        public ArrayList GetChildKey(long nParentKey)
        {
            var childKeys = GetDBObjectTreeRepository().GetChildrenbyParent(nParentKey);

            ArrayList arrChildKeys = new ArrayList();

            foreach (long childKey in childKeys)
            {
                arrChildKeys.Add(childKey);
            }

            return arrChildKeys;
        }

        /// <summary>
        /// Same copy as GetChildKey, in the other direction: the keys come from GetParentbyChild
        /// for nChildKey.
        /// </summary>
        public ArrayList GetParentKey(long nChildKey)
        {
            var parentKeys = GetDBObjectTreeRepository().GetParentbyChild(nChildKey);
            ArrayList arrParentKeys = new ArrayList();

            foreach (long parentKey in parentKeys)
            {
                arrParentKeys.Add(parentKey);
            }

            return arrParentKeys;
        }

        public ArrayList GetObjectKeybyType(long nKey, int nUserType)
        {
            IEnumerable<long> objKeys = null;

            // A user key goes to GetObjectKeysbyChild and every other type to
            // GetObjectKeysbyParent; the keys are then copied into the list unchanged.
            if(nUserType == (int)ObjectType.User)
            {
                objKeys = GetDBObjectTreeRepository().GetObjectKeysbyChild(nKey);
            }
            else
            {
                objKeys = GetDBObjectTreeRepository().GetObjectKeysbyParent(nKey);
            }

            ArrayList arrObjKeys = new ArrayList();

            foreach(long objKey in objKeys)
            {
                arrObjKeys.Add(objKey);
            }

            return arrObjKeys;
        }

        /// <summary>
        /// Returns false on any exception instead of passing it on; ID is set first because
        /// DeleteDb deletes by the model's ObjectKey.
        /// </summary>
        private bool RemoveObjectTree(long nObjKey)
        {
            try
            {
                ID = nObjKey;
                DeleteDb();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public ArrayList GetAllObjectInfoFromDB(long lParentKey, long lChildKey)
        {
            // Exactly one side must be positive and the other -1; for example (5, -1) queries by
            // parent 5 and (-1, 9) by child 9.
            DataSet dsObjMg = null;

            // Search By parentKey
            if (lParentKey > 0 && lChildKey == -1)
            {
                dsObjMg = GetDBObjectTreeRepository().GetObjectsbyParent(lParentKey);
            }
            // Search by childKey
            else if (lParentKey == -1 && lChildKey > 0)
            {
                dsObjMg = GetDBObjectTreeRepository().GetObjectsbyChild(lChildKey);
            }

            ArrayList arObjectValue = new ArrayList();

            foreach (DataRow drEach in dsObjMg.Tables[0].Rows)
            {
                // Rows without a parent key are skipped before Db2Object, whose Convert.ToInt64
                // would throw on DBNull.
                if (drEach["PARENTKEY"] == DBNull.Value)
                {
                    continue;
                }

                var objtree = CreateVcmObjectTree();
                objtree.Db2Object(drEach);
                arObjectValue.Add(objtree);
            }

            return arObjectValue;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="nParentKey"></param>
        /// <param name="nChildKey"></param>
        /// <returns></returns>
        public long GetObjectKey(long nParentKey, long nChildKey)
        {
            var objkeys = GetDBObjectTreeRepository().GetObjectsbyKeys(nParentKey, nChildKey);
            
            // Last() returns the final key the repository yields and throws on an empty sequence,
            // which the catch in RemoveObjectItem turns into false.
            return objkeys.Last();
        }

        public bool RemoveObjectTreeList(long lUserKey, int nUserType)
        {
            var vcmUser = CreateVcmUser();
            ArrayList arrObjKeys = null;

            // Remove all user group link
            arrObjKeys = GetParentKey(lUserKey);
            // Each parent key of the user is passed to GetVlmUser, and the object found, if any,
            // is deleted through its own DeleteDb.
            foreach (long objKey in arrObjKeys)
            {
                IUser user = vcmUser.GetVlmUser(objKey);
                user?.DeleteDb();
            }

            // Remove Object tree
            ArrayList arrObjectKeys = GetObjectKeybyType(lUserKey, nUserType);
            // Stops at the first link that fails to delete and returns false; links deleted before
            // that stay deleted.
            foreach(long nKey in arrObjectKeys)
            {
                VlmObjectTree pTempObjectTree = CreateVcmObjectTree();
                if (false == pTempObjectTree.RemoveObjectTree(nKey))
                    return false;
            }

            return true;
        }

        public bool RemoveObjectItem(string sUserName,
            VelvovoObjecttree objTreeInfo, string parentName, string childName)
        {
            try
            {
                // A negative object key means there is no link row for this parent and child, and
                // nothing is removed.
                var nObjkey = GetObjectKey(objTreeInfo.ParentKey.Value, objTreeInfo.ChildKey.Value);
                if (nObjkey < 0)
                    return false;

                var vcmUser = CreateVcmUser();
                IUser user = vcmUser.GetVlmUser(sUserName);
                // A user whose ID is below zero counts as not found, and the removal is refused
                // before any row is touched.
                if (user.ID < 0)
                    return false;

                // The audit pair below is written only after the delete succeeds; if either audit
                // call fails, the catch reports false although the link is already gone.
                VlmObjectTree pObject = CreateVcmObjectTree();
                if (false == pObject.RemoveObjectTree(nObjkey))
                    return false;

                // GROUP USER REMOVED
                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(objTreeInfo.ParentKey.Value, (int)HistoryObjectTypes.AUTH_GROUP, "AuditTrail.Group.UserRemoved.2", new string[] { childName, parentName}));
                // USER REMOVED FROM GROUP
                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(objTreeInfo.ChildKey.Value, (int)HistoryObjectTypes.AUTH_GROUP, "AuditTrail.User.RemovedFromGroup.2", new string[] { childName, parentName }));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Explicit interface member: builds a new model from the row with the ConvertToModel
        /// extension and leaves this instance unchanged.
        /// </summary>
        VelvovoObjecttree IWCFObject<VelvovoObjecttree>.Data2Object(DataRow row)
        {
            return row.ConvertToModel<VelvovoObjecttree>();
        }
    }
}
