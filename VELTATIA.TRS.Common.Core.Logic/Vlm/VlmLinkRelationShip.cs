/*
 * Maintains the rows that tie one hyperlink to one link group, identified by the pair of
 * HYPERLINK_KEY and LINKGROUP_KEY. Inserts, deletes and existence checks go through a relationship
 * repository fetched on each call, and deleting by group name first resolves the name to a key
 * through a VlmLinkGroup. ID and LinkGroupKey read and write the same LinkgroupKey field of the
 * model, so the repository results that InsertDb and DeleteDb assign to ID replace the group key.
 */
using System;

using System.Collections;

using System.Data;

using VELTATIA.TRS.Common.Data.Domain;

using VELTATIA.TRS.Common.Data.Logic;

using VELTATIA.TRS.Common.Security.Interface;

using VELTATIA.TRS.Common.Data.Interface;

using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;

using Unity;



namespace VELTATIA.TRS.Common.Core.Logic.Vlm

{

    [Serializable]
    public class VlmLinkRelationShip : IdObject, IDbObject, IWCFObject<LmLinkrelationship>
    {
        public LmLinkrelationship DataModel { get; set; } = new LmLinkrelationship();
        [InjectionConstructor]
        public VlmLinkRelationShip() { }

        #region Properties

        /// <summary>
        /// Shares the LinkgroupKey field with LinkGroupKey; the model holds no separate key for the
        /// relationship row.
        /// </summary>
        public override long ID
        {

            get { return DataModel.LinkgroupKey; }
            set { DataModel.LinkgroupKey = value; }
        }

        public long HyperlinkKey
        {
            get { return DataModel.HyperlinkKey; }
            set { DataModel.HyperlinkKey = value; }
        }

        public long LinkGroupKey
        {
            get { return DataModel.LinkgroupKey; }
            set { DataModel.LinkgroupKey = value; }
        }

        #endregion Properties

        [Dependency]
        public Func<VlmLinkGroup> GetVcmLinkGroupHandle { get; set; }

        [Dependency]
        public Func<IDBLinkRelationshipRepository> GetDBLinkRelationshipRepository { get; set; }

        #region IDbObject

        public void InsertDb()
        {
            ID = GetDBLinkRelationshipRepository().AddNew(DataModel).Value;
        }

        /// <summary>
        /// Deletes by the hyperlink and group key pair, and assigns the repository's return value
        /// directly to ID.
        /// </summary>
        public void DeleteDb()
        {

            ID = GetDBLinkRelationshipRepository().Delete(DataModel.HyperlinkKey, DataModel.LinkgroupKey);
        }

        public void UpdateDb()
        {
        }

        public void Db2Object(DataRow row)
        {

            LinkGroupKey = Convert.ToInt64(row["LINKGROUP_KEY"]);
            HyperlinkKey = Convert.ToInt64(row["HYPERLINK_KEY"]);
        }

        public Hashtable Object2Db()
        {

            Hashtable table = new Hashtable();
            table["LINKGROUP_KEY"] = LinkGroupKey;
            table["HYPERLINK_KEY"] = HyperlinkKey;
            return table;
        }

        #endregion IDbObject

        /// <summary>
        /// This function is to insert Link Relationship information into LINKRELATIONSHIP SQL Table
        /// </summary>
        /// <param name="hyperlinkKey"></param>
        /// <param name="linkGroupKey"></param>
        /// <returns></returns>
        public bool InsertLinkRelationShipInfo(long hyperlinkKey, long linkGroupKey)
        {
            // Both keys must be set before InsertDb writes the model; the result is true when the
            // value stored back into ID is nonzero.
            HyperlinkKey = hyperlinkKey;
            LinkGroupKey = linkGroupKey;
            InsertDb();
            return ID != 0;
        }


        public bool DeleteLinkRelationShipInfo(long hyperlinkKey, string linkGroupName)
        {
            // A group key below 1, including the 0 that GetLinkGroupKey returns when no single
            // group matches, ends the call with false before anything is deleted.
            long linkgroupKey = GetVcmLinkGroupHandle().GetLinkGroupKey(linkGroupName);

            if (linkgroupKey < 1)
            {
                return false;
            }
            else
            {
                HyperlinkKey = hyperlinkKey;
                LinkGroupKey = linkgroupKey;
                DeleteDb();
                return ID != 0;
            }


        }


        /// <summary>
        /// This function is to check existence of Link Relationship information from LINKRELATIONSHIP SQL Table
        /// </summary>
        /// <param name="hyperlinkKey"></param>
        /// <param name="linkGroupKey"></param>
        /// <param name="useGroupKey"></param>
        /// <returns></returns>
        public bool IsExistLinkRelationShip(long hyperlinkKey, long linkGroupKey, bool useGroupKey)
        {
            // The query returns a count row. The result is true only when there is exactly one
            // such row and its TOTAL_COUNT is exactly 1, so counts of 0 and 2 both give false.
            DataSet ds = GetDBLinkRelationshipRepository().GetTotalLinkRelationshipByHyperlinkAndLinkGroup(hyperlinkKey, linkGroupKey);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count != 1)
            {
                return false;
            }

            DataRow row = rows[0];
            if (Convert.ToInt64(row["TOTAL_COUNT"]) != 1)
            {
                return false;
            }

            return true;
        }

        #region IWCFObject
        /// <summary>
        /// Returns a new model built from the row and leaves this instance unchanged.
        /// </summary>
        public LmLinkrelationship Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmLinkrelationship>();
        }
        #endregion IWCFObject
    }
}
