/*
 * Links a bookmark to a bookmark group through an LmBookmarkrelationship model that holds the two
 * keys. Inserts and deletes go through the injected relationship repository. To delete by group
 * name, the code first resolves the name to a key with a VlmBookmarkGroup from the injected
 * factory. ID and BookmarkGroupKey both read and write the model's BookmarkgroupKey, so the values
 * that InsertDb and DeleteDb assign to ID replace the group key held in the model.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    [Serializable]
    public class VlmBookmarkRelationShip : IdObject, IDbObject, IWCFObject<LmBookmarkrelationship>
    {
        public LmBookmarkrelationship DataModel { get; set; } = new LmBookmarkrelationship();

        [InjectionConstructor]
        public VlmBookmarkRelationShip()
        {
        }

        #region Properties
        public override long ID
        {
            get { return DataModel.BookmarkgroupKey; }
            set { DataModel.BookmarkgroupKey = value; }
        }

        public long BookmarkKey
        {
            get { return DataModel.BookmarkKey; }
            set { DataModel.BookmarkKey = value; }
        }

        public long BookmarkGroupKey
        {
            get { return DataModel.BookmarkgroupKey; }
            set { DataModel.BookmarkgroupKey = value; }
        }
        #endregion Properties

        #region Dependeny
        [Dependency]
        public Func<IDBBookmarkRelationshipRepository> GetDBBookmarkRelationshipRepository { get; set; }

        [Dependency]
        public Func<VlmBookmarkGroup> CreateVcmBookmarkGroup { get; set; }
        #endregion Dependency

        #region Db Access
        public void InsertDb()
        {
            ID = GetDBBookmarkRelationshipRepository().AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
            // Passes the whole model, so BookmarkKey and BookmarkGroupKey must both be set first;
            // the returned value is stored through ID.
            ID = GetDBBookmarkRelationshipRepository().DeleteDbObject(DataModel).Value;
        }

        public void UpdateDb()
        {
        }
        #endregion Db Access

        #region Mapping
        public void Db2Object(DataRow row)
        {
            // Reads only the two key columns, with the same names that Object2Db writes.
            BookmarkGroupKey = Convert.ToInt64(row["BOOKMARKGROUP_KEY"]);
            BookmarkKey = Convert.ToInt64(row["BOOKMARK_KEY"]);
        }

        public Hashtable Object2Db()
        {
            Hashtable ht = new Hashtable();
            ht["BOOKMARKGROUP_KEY"] = BookmarkGroupKey;
            ht["BOOKMARK_KEY"] = BookmarkKey;
            return ht;
        }


        #endregion Mapping

        #region IVlmBookmarkRelationShipService

        public bool InsertBookmarkRelationShipInfo(long bookmarkKey, long bookmarkGroupKey)
        {
            // Apart from the two keys set here, DataModel keeps its previous state; success means
            // AddNew returned a non-zero value.
            DataModel.BookmarkKey = bookmarkKey;
            DataModel.BookmarkgroupKey = bookmarkGroupKey;
            InsertDb();
            return ID != 0;
        }

        public bool DeleteBookmarkRelationShipInfo(long bookmarkKey, string bookmarkGroupName)
        {
            VlmBookmarkGroup bmgroup = CreateVcmBookmarkGroup();
            // GetBookmarkGroupKey returns 0 unless exactly one group has this name, and any value
            // below 1 ends the call before a delete is tried.
            long ctm = bmgroup.GetBookmarkGroupKey(bookmarkGroupName);
            if (ctm < 1) { return false; }
            // Both keys must be in the model before DeleteDb sends it to the repository; a
            // non-zero returned value counts as success.
            BookmarkKey = bookmarkKey;
            BookmarkGroupKey = ctm;
            DeleteDb();
            return ID != 0;
        }
        public bool IsExistBookmarkRelationShip(long bookmarkKey, long bookmarkGroupKey, bool useGroupKey)
        {
            // Passes all three arguments, including useGroupKey, unchanged to the repository's own
            // existence check.
            return GetDBBookmarkRelationshipRepository().IsExistBookmarkRelationShip(bookmarkKey, bookmarkGroupKey, useGroupKey);
        }
        #endregion IVlmBookmarkRelationShipService
        public LmBookmarkrelationship Data2Object(DataRow row)
        {
            // Converts a row to a new model with the ConvertToModel extension and leaves this
            // object unchanged.
            return row.ConvertToModel<LmBookmarkrelationship>();
        }
    }
}
