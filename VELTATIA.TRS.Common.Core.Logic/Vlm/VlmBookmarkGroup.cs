/*
 * Wraps one bookmark-group row in an LmBookmarkgroup model, with ID mapped to its BookmarkgroupKey
 * and the group name as the only other field. Groups are created through the repository factory
 * that Unity injects, either from a supplied model or from a name alone. Groups can also be looked
 * up by name to get their key.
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
    public class VlmBookmarkGroup : IdObject, IDbObject, IWCFObject<LmBookmarkgroup>
    {
        public LmBookmarkgroup DataModel { get; set; } = new LmBookmarkgroup();

        public VlmBookmarkGroup()
        {

        }

        #region Properties
        public override long ID
        {
            get { return DataModel.BookmarkgroupKey; }
            set { DataModel.BookmarkgroupKey = value; }
        }

        public string BookmarkGroupName
        {
            get { return DataModel.BookmarkgroupName; }
            set { DataModel.BookmarkgroupName = value; }
        }
        #endregion Properties

        #region Dependency Injection
        [Dependency]
        public Func<IDBBookmarkGroupRepository> GetDBBookmarkGroupRepository { get; set; }
        #endregion Dependency Injection

        #region Db Access
        public void InsertDb()
        {
            // The key AddNew returns becomes ID, and both InsertBookmarkGroupInfo overloads report
            // it back.
            ID = GetDBBookmarkGroupRepository().AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
        }

        public void UpdateDb()
        {
        }
        #endregion Db Access

        #region Mapping
        public void Db2Object(DataRow row)
        {
            // Only the name is read here; ID keeps whatever value it already had.
            BookmarkGroupName = Convert.ToString(row["BOOKMARKGROUP_NAME"]);
        }

        public Hashtable Object2Db()
        {
            Hashtable ht = new Hashtable();
            ht["BOOKMARKGROUP_KEY"] = ID;
            ht["BOOKMARKGROUP_NAME"] = BookmarkGroupName;
            return ht;
        }

        #endregion Mapping

        #region IVlmBookmarkGroupService

        public long InsertBookmarkGroupInfo(LmBookmarkgroup lmBookmarkgroup)
        {
            DataModel = lmBookmarkgroup;
            InsertDb();
            return ID;
        }

        /// <summary>
        /// Returns the key only when exactly one row matches; no rows or several rows both give 0,
        /// which DeleteBookmarkRelationShipInfo treats as not found.
        /// </summary>
        public long GetBookmarkGroupKey(string submissionTag)
        {
            DataSet ds = GetDBBookmarkGroupRepository().GetBookmarkGroupKey(submissionTag);
            DataRowCollection drc = ds.Tables[0].Rows;
            if (drc.Count == 1)
            {
                DataRow row = drc[0];
                return Convert.ToInt64(row["BOOKMARKGROUP_KEY"]);
            }
            return 0;
        }

        public bool InsertBookmarkGroupInfo(string lmBookmarkgroupName)
        {
            // Only the name is set on the current DataModel, so any key it already holds goes to
            // AddNew as well.
            DataModel.BookmarkgroupName = lmBookmarkgroupName;
            InsertDb();
            // Success means the returned key is positive.
            return ID > 0;
        }

        #endregion IVlmBookmarkGroupService
        /// <summary>
        /// Converts a row to a new model and leaves this object unchanged.
        /// </summary>
        public LmBookmarkgroup Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmBookmarkgroup>();

        }
    }
}
