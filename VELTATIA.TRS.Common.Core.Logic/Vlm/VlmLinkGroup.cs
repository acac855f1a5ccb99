/*
 * Keeps named link groups and ties links and bookmarks to the group named by a node container.
 * Relate looks up the group key by name, creates the group when none is found, and adds a
 * relationship row only if one does not already exist; IsRelated makes the same lookups without
 * writing. Hyperlinks use a link relationship helper built once in Initialize, while bookmarks use
 * freshly created bookmark group and relationship objects. Unity must call Initialize after
 * injecting the factories, because Relate and IsRelated rely on that helper for hyperlinks.
 */
using System;
using System.Collections;
using System.Data;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    [Serializable]
    public class VlmLinkGroup: IdObject, IDbObject, IWCFObject<LmLinkgroup>
    {
        /// <summary>
        /// Created by Initialize and reused for every hyperlink lookup and insert made through this
        /// instance; it stays null until Initialize has run.
        /// </summary>
        VlmLinkRelationShip _vcmLinkRelationShip=null;
         public LmLinkgroup DataModel { get; set; } = new LmLinkgroup();
        [InjectionConstructor]
        public VlmLinkGroup() { }

        /// <summary>
        /// Marked InjectionMethod, so Unity calls it after property injection, when
        /// CreateVcmLinkRelationShip is already set.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            _vcmLinkRelationShip = CreateVcmLinkRelationShip();
        }

        #region Properties

        public override long ID
        {
            get { return DataModel.LinkgroupKey; }
            set { DataModel.LinkgroupKey = value; }
        }
        public string LinkGroupName
        {
            get { return DataModel.LinkgroupName; }
            set { DataModel.LinkgroupName = value; }
        }
        #endregion Properties

        [Dependency]
        public Func<VlmLinkGroup> CreateVcmLinkGroup { get; set; }

        [Dependency]
        public Func<VlmBookmarkGroup> CreateVcmBookmarkGroup { get; set; }

        [Dependency]
        public Func<VlmLinkRelationShip> CreateVcmLinkRelationShip { get; set; }

        [Dependency]
        public Func<VlmBookmarkRelationShip> CreateVcmBookmarkRelationShip { get; set; }

        [Dependency]
        public Func<IDBLinkGroupRepository> GetDBLinkGroupRepository { get; set; }

        #region IDbObject

        /// <summary>
        /// The repository result becomes ID, which InsertLinkGroupInfo and Relate then read as the
        /// new group's key.
        /// </summary>
        public void InsertDb()
        {
            ID = GetDBLinkGroupRepository().AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
        }

        public void UpdateDb()
        {
        }

        /// <summary>
        /// Only the name is read; the key column is not copied into ID.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            LinkGroupName = Convert.ToString(row["LINKGROUP_NAME"]);
        }

        public Hashtable Object2Db()
        {
            Hashtable table = new Hashtable();
            table["LINKGROUP_KEY"] = ID;
            table["LINKGROUP_NAME"] = LinkGroupName;

            return table;
        }

        #endregion IDbObject    

        /// <summary>
        /// Sets just the name on the current model before inserting, and returns true when the new
        /// key is positive.
        /// </summary>
        public bool InsertLinkGroupInfo(string linkGroupName)
        {
            LinkGroupName = linkGroupName;
            InsertDb();
            return ID > 0;
        }
        /// <summary>
        /// To insert Linkgroup.
        /// </summary>
        /// <param name="linkGroup"></param>
        /// <returns></returns>
        public long InsertLinkGroup(LmLinkgroup linkGroup)
        {
            // The whole model is replaced by the argument, so its values are what gets inserted;
            // the return value is the key the repository assigned.
            DataModel = linkGroup;            
            InsertDb();
            return ID;
        }

        /// <summary>
        /// This function is to get link group key information from LINKGROUP SQL Table
        /// </summary>
        /// <param name="submissionTag"></param>
        /// <returns></returns>
        public long GetLinkGroupKey(string submissionTag)
        {

            // A key is returned only when exactly one row matches; no match and several matches
            // both give 0, which Relate treats as a missing group.
            DataSet ds = GetDBLinkGroupRepository().GetLinkGroupKey(submissionTag);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count == 1)
            {
                DataRow row = rows[0];
                return Convert.ToInt64(row["LINKGROUP_KEY"]);
            }

            return 0;
        }

        public void Relate(INodeContainer nodeContainer, ILink link)
        {
            // The runtime type of the link picks the path: hyperlinks use link groups, bookmarks
            // use bookmark groups, and any other ILink throws ArgumentException.
            if (link is IHyperLink)
            {
                long linkGroupKey = GetLinkGroupKey(nodeContainer.GroupName);
                if (linkGroupKey == 0)
                {
                    VlmLinkGroup vcmLinkGroup = CreateVcmLinkGroup();
                    // The new group's key is taken from its ID, where InsertDb stored the
                    // repository result.
                    bool tmpResult = vcmLinkGroup.InsertLinkGroupInfo(nodeContainer.GroupName);
                    linkGroupKey = vcmLinkGroup.ID;
                }

                // Checking first keeps a single relationship row for each link and group pair when
                // Relate is called more than once for that pair.
                if (!_vcmLinkRelationShip.IsExistLinkRelationShip(link.ID, linkGroupKey, true))
                {
                    _vcmLinkRelationShip.InsertLinkRelationShipInfo(link.ID, linkGroupKey);
                }
            }
            else if (link is IBookmark)
            {
                VlmBookmarkGroup vcmBookmarkGroup = CreateVcmBookmarkGroup();
                long bookmarkGroupKey = vcmBookmarkGroup.GetBookmarkGroupKey(nodeContainer.GroupName);

                if (bookmarkGroupKey == 0)
                {
                    // A second bookmark group object does the insert, and the new key is read from
                    // its ID.
                    VlmBookmarkGroup vcmBookmarkGroup2 = CreateVcmBookmarkGroup();
                    bool tmpResult = vcmBookmarkGroup2.InsertBookmarkGroupInfo(nodeContainer.GroupName);

                    bookmarkGroupKey = vcmBookmarkGroup2.ID;
                }

                VlmBookmarkRelationShip vcmBookmarkRelationShip = CreateVcmBookmarkRelationShip();
                if (!vcmBookmarkRelationShip.IsExistBookmarkRelationShip(link.ID, bookmarkGroupKey, true))
                {
                    VlmBookmarkRelationShip vcmBookmarkRelationShip2 = CreateVcmBookmarkRelationShip();
                    vcmBookmarkRelationShip2.InsertBookmarkRelationShipInfo(link.ID, bookmarkGroupKey);
                }
            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Read-only counterpart of Relate: it makes the same group and relationship lookups but
        /// writes nothing, and throws ArgumentException for the same unsupported link types.
        /// </summary>
        public bool IsRelated(INodeContainer nodeContainer, ILink link)
        {
            DBNullHelper dbNullHelper = new DBNullHelper();

            if (link is IHyperLink)
            {
                long linkGroupKey = GetLinkGroupKey(nodeContainer.GroupName);
                // GetLinkGroupKey reports a missing group as 0; DBNullHelper judges that value
                // here to decide whether to stop early with false.
                if (dbNullHelper.IsNull(linkGroupKey)) return false;

                return _vcmLinkRelationShip.IsExistLinkRelationShip(link.ID, linkGroupKey, true);
            }
            else if (link is IBookmark)
            {
                VlmBookmarkGroup vcmBookmarkGroup = CreateVcmBookmarkGroup();

                long bookmarkGroupKey = vcmBookmarkGroup.GetBookmarkGroupKey(nodeContainer.GroupName);

                if (dbNullHelper.IsNull(bookmarkGroupKey)) return false;

                VlmBookmarkRelationShip vcmBookmarkRelationShip = CreateVcmBookmarkRelationShip();
                return vcmBookmarkRelationShip.IsExistBookmarkRelationShip(link.ID, bookmarkGroupKey, true);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        #region IWCFObject

        /// <summary>
        /// Returns a new model built from the row and leaves this instance unchanged.
        /// </summary>
        public LmLinkgroup Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmLinkgroup>();
        }
        #endregion IWCFObject
    }
}
