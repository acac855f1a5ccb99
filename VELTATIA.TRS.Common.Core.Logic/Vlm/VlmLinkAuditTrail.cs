/*
 * Records and reads the audit history of links, wrapping an LmHyperlinkAudittrail model that every
 * property passes through to. Log builds a fresh instance through the injected
 * CreateVcmLinkAuditTrail factory, fills it from an ILink, an action code and a user name taken by
 * default from the login service, and inserts it; the instance Log is called on is not modified.
 * GetHistoryInfo first resolves DMS file details to a document key through a VlmFile and only then
 * queries the audit repository. The two GetDescription methods build the text stored in the
 * Description column for copy and node-delete actions.
 */
using System;
using System.Collections;
using System.Data;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    [Serializable]
    public class VlmLinkAuditTrail : IdObject, IDbObject, IWCFObject<LmHyperlinkAudittrail>
    {
        public LmHyperlinkAudittrail DataModel { get; set; } = new LmHyperlinkAudittrail();

        [InjectionConstructor]
        public VlmLinkAuditTrail() { }

        public override long ID
        {
            get { return DataModel.AudittrailKey; }
            set { DataModel.AudittrailKey = value; }
        }

        /// <summary>
        /// ContentKey is the model's HyperlinkKey and maps to the HYPERLINK_KEY column.
        /// </summary>
        public long ContentKey
        {
            get { return DataModel.HyperlinkKey; }
            set { DataModel.HyperlinkKey = value; }
        }

        public long DocumentKey
        {
            get { return DataModel.DocumentKey; }
            set { DataModel.DocumentKey = value; }
        }

        public string UserID
        {
            get { return DataModel.UserId; }
            set { DataModel.UserId = value; }
        }

        public long Action
        {
            get { return DataModel.Action; }
            set { DataModel.Action = value; }
        }

        public DateTime ActionDate
        {
            get { return DataModel.Actiondatetime; }
            set { DataModel.Actiondatetime = value; }
        }

        public long ChangedItem
        {
            get { return DataModel.ChangedItem; }
            set { DataModel.ChangedItem = value; }
        }

        public string Description
        {
            get { return DataModel.Description; }
            set { DataModel.Description = value; }
        }

        public long ContentType
        {
            get { return DataModel.Contenttype; }
            set { DataModel.Contenttype = value; }
        }

        public string AppCategory
        {
            get { return DataModel.Appcategory; }
            set { DataModel.Appcategory = value; }
        }

        [Dependency]
        public Func<VlmLinkAuditTrail> CreateVcmLinkAuditTrail { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<VlmFile> CreateVcmFile { get; set; }

        [Dependency]
        public Func<IDBAuditTrailRepository> GetDBAuditTrailRepository { get; set; }

        #region IDbObject

        public void InsertDb()
        {
            ID = GetDBAuditTrailRepository().AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
            ID = GetDBAuditTrailRepository().Delete(DataModel.AudittrailKey).Value;
        }

        public void UpdateDb()
        {
            ID = GetDBAuditTrailRepository().Update(DataModel).Value;
        }

        /// <summary>
        /// AUDITTRAIL_KEY is not read, so ID keeps its prior value; ACTIONDATETIME must hold a
        /// value that Convert.ToDateTime accepts.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            ContentKey = Convert.ToInt64(row["HYPERLINK_KEY"]);
            DocumentKey = Convert.ToInt64(row["DOCUMENT_KEY"]);
            UserID = Convert.ToString(row["USER_ID"]);
            Action = Convert.ToInt64(row["ACTION"]);
            ActionDate = Convert.ToDateTime(row["ACTIONDATETIME"]);
            ChangedItem = Convert.ToInt64(row["CHANGED_ITEM"]);
            Description = Convert.ToString(row["DESCRIPTION"]);
            ContentType = Convert.ToInt64(row["CONTENTTYPE"]);
            AppCategory = Convert.ToString(row["APPCATEGORY"]);
        }

        /// <summary>
        /// Includes the key as well as every column that Db2Object reads.
        /// </summary>
        public Hashtable Object2Db()
        {
            Hashtable table = new Hashtable();
            table["AUDITTRAIL_KEY"] = ID;
            table["HYPERLINK_KEY"] = ContentKey;
            table["DOCUMENT_KEY"] = DocumentKey;
            table["USER_ID"] = UserID;
            table["ACTION"] = Action;
            table["ACTIONDATETIME"] = ActionDate;
            table["CHANGED_ITEM"] = ChangedItem;
            table["DESCRIPTION"] = Description;
            table["CONTENTTYPE"] = ContentType;
            table["APPCATEGORY"] = AppCategory;

            return table;
        }

        #endregion IDbObject

        /// <summary>
        /// Copies every field except the key and Actiondatetime, so an inserted record keeps
        /// whatever ActionDate this instance already had.
        /// </summary>
        private void SetMembers(LmHyperlinkAudittrail lmHyperlinkAudittrail)
        {
            ContentKey = lmHyperlinkAudittrail.HyperlinkKey;
            DocumentKey = lmHyperlinkAudittrail.DocumentKey;
            UserID = lmHyperlinkAudittrail.UserId;
            Action = lmHyperlinkAudittrail.Action;
            ChangedItem = lmHyperlinkAudittrail.ChangedItem;
            Description = lmHyperlinkAudittrail.Description;
            ContentType = lmHyperlinkAudittrail.Contenttype;
            AppCategory = lmHyperlinkAudittrail.Appcategory;
        }

        /// <summary>
        /// Returns true only when the repository gave back a positive key.
        /// </summary>
        public bool InsertHistoryInfo(LmHyperlinkAudittrail lmHyperlinkAudittrail)
        {
            SetMembers(lmHyperlinkAudittrail);
            InsertDb();
            return ID > 0;
        }

        /// <summary>
        /// This function is to get history information records from HYPERLINKNAUDITTRAIL SQL Table
        /// </summary>
        /// <param name="contentKey"></param>
        /// <param name="dmsInfo"></param>
        /// <param name="objectID"></param>
        /// <param name="version"></param>
        /// <param name="ContentType"></param>
        /// <param name="modifiedDate"></param>
        /// <param name="pageCount"></param>
        /// <param name="isPrimaryRendition"></param>
        /// <param name="leafNodeKey"></param>
        /// <param name="groupName"></param>
        /// <param name="contentType"></param>
        /// <param name="allInfo"></param>
        /// <returns></returns>
        public object[] GetHistoryInfo(long contentKey, VelvovoDmsdocument dmsInfo, string objectID,
            string version, string ContentType, DateTime? modifiedDate, int pageCount,
            int isPrimaryRendition, long leafNodeKey, string groupName, long contentType,
            bool allInfo)
        {
            // The string ContentType parameter describes the file given to VlmFile, while the long
            // contentType parameter further down filters the history query; they are separate
            // values.
            VlmFile rendition = CreateVcmFile();
            rendition.SetData(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId,
                objectID, version, ContentType, dmsInfo.ReferencePath,
                dmsInfo.Name, isPrimaryRendition, pageCount,
                dmsInfo.CreationDate, modifiedDate);

            // exists DMS file ?
            long docKey = rendition.GetDocumentKey();
            // A document key of 0 ends the lookup with {false, null} before the audit table is
            // queried.
            if (docKey == 0) return new object[] { false, null };

            DataSet ds = GetDBAuditTrailRepository().GetHistoryInfo(docKey, contentKey, groupName, contentType, allInfo);

            DataRowCollection rowCollection = ds.Tables[0].Rows;

            // On success the second element is the DataRowCollection of the first table itself, so
            // callers read the raw rows rather than model objects.
            if (rowCollection.Count > 0)
            {
                return new object[] { true, rowCollection };
            }
            return new object[] { false, null };
        }

        /// <summary>
        /// The current user may be null here; the null-conditional then passes a null user name,
        /// along with an empty description, to the five-argument overload.
        /// </summary>
        public void Log(ILink link, VcmActionCode action, string product)
        {
            IUser user = GetServiceHelper().LoginService.User;

            Log(link, action, product, string.Empty, user?.Name);
        }

        public void Log(ILink link, VcmActionCode action, string product, string description)
        {
            // The user name is read from the login service at the time of the call, and the
            // caller's description is forwarded.
            Log(link, action, product, description, GetServiceHelper().LoginService.User.Name);
        }

        public void Log(ILink link, VcmActionCode action, string product, string description, string userName)
        {
            // A new instance is created for each entry, so every call inserts a separate row and
            // this object's own model stays untouched.
            VlmLinkAuditTrail vcmLinkAuditTrail = CreateVcmLinkAuditTrail();

            vcmLinkAuditTrail.ContentKey = link.ID;
            vcmLinkAuditTrail.DocumentKey = link.SourceRendition.ID;
            vcmLinkAuditTrail.UserID = userName;
            // Stores the numeric value of the enum. ChangedItem is always -1, and the timestamp is
            // the local DateTime.Now at the moment of logging.
            vcmLinkAuditTrail.Action = (int)action;
            vcmLinkAuditTrail.ActionDate = DateTime.Now;
            vcmLinkAuditTrail.ChangedItem = -1;
            vcmLinkAuditTrail.Description = description;
            vcmLinkAuditTrail.ContentType = link.Type;
            vcmLinkAuditTrail.AppCategory = product;
            vcmLinkAuditTrail.InsertDb();
        }

        /// <summary>
        /// The text comes from two independent choices: the prefix from ActionType and the suffix
        /// from the link's Type. An unhandled value in either gives an empty string. Example:
        /// ActionType.Web, Type 2 and orgILinkId 15 give: Create a "Web_Bookmark" by copying from
        /// original bookmark ID 15.
        /// </summary>
        public string GetDescriptionForCopy(ILink iLink, long orgILinkId)
        {
            string description = string.Empty;
            switch (iLink.ActionType)
            {
                case ActionType.Internal:
                    description = "Create an \"Internal_";
                    break;
                case ActionType.External:
                    description = "Create an \"External_";
                    break;
                case ActionType.OpenFile:
                    description = "Create an \"Open a File_";
                    break;
                case ActionType.Web:
                    description = "Create a \"Web_";
                    break;
                case ActionType.None:
                    description = "Create a \"None_";
                    break;
                default:
                    return string.Empty;
            }
            // The suffix closes the quote that the prefix opened, so changes to one side must
            // match the other.
            if (iLink.Type == 1)
            {
                description += "Link\" by copying from original link ID " + orgILinkId;
            }
            else if (iLink.Type == 2)
            {
                description += "Bookmark\" by copying from original bookmark ID " + orgILinkId;
            }
            else
            {
                return string.Empty;
            }
            return description;
        }

        /// <summary>
        /// Products are compared with ==, which is exact and case-sensitive; any other product,
        /// including null, gets the generic node text. Example: the second product string with
        /// nodeId 7 gives "Deleted by removing Leaf ID 7".
        /// </summary>
        public string GetDescriptionForNodeDelete(string product, long nodeId)
        {
            string description = string.Empty;

            if (product == "VELVOVOPublisher")
            {
                description = "Deleted by removing Publisher Node ID " + nodeId;
            }
            else if (product == "eCTDXPress")
            {
                description = "Deleted by removing Leaf ID " + nodeId;
            }
            else
            {
                description = "Deleted by removing Node ID " + nodeId;
            }
            return description;
        }

        #region IWCFObject

        /// <summary>
        /// Returns a new model built from the row and leaves this instance unchanged.
        /// </summary>
        public LmHyperlinkAudittrail Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmHyperlinkAudittrail>();
        }

        #endregion IWCFObject
    }
}
