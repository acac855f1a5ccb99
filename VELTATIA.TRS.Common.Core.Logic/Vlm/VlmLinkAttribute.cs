/*
 * Wraps one row of the link attribute table (author, owner, category, keyword and several numeric
 * flags) around an LmLinkattribute model that every property reads and writes directly. Database
 * work goes through a repository fetched from the injected GetDBLinkAttributeRepository factory on
 * each call, and InsertDb, UpdateDb and DeleteDb store the repository's returned value back into
 * ID. Reads fill this instance from a DataRow, build one new instance per row through the injected
 * CreateVcmLinkAttribute factory, or return small found/value pairs for a hyperlink key. Both
 * injected properties must be set, normally by Unity, before any database method runs.
 */
using System;
using System.Collections;
using System.Data;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    [Serializable]
    public class VlmLinkAttribute : IdObject, IDbObject, IAttribute, IWCFObject<LmLinkattribute>
    {
        public enum Command
        {
            GetAttributes
        }

        /// <summary>
        /// The model is the only state of the object; every property below passes straight through
        /// to it, so replacing DataModel, as SetMember does, changes all property values at once.
        /// </summary>
        public LmLinkattribute DataModel { get; set; } = new LmLinkattribute();

        /// <summary>
        /// Unity builds instances through this constructor and then fills the Dependency
        /// properties; an instance made with plain new keeps both factory properties null.
        /// </summary>
        [InjectionConstructor]
        public VlmLinkAttribute() { }

        /// <summary>
        /// ID is the model's LinkattributeKey and is overwritten by InsertDb, UpdateDb and DeleteDb
        /// with the repository result.
        /// </summary>
        public override long ID
        {
            get { return DataModel.LinkattributeKey; }
            set { DataModel.LinkattributeKey = value; }
        }

        public long HyperLinkKey
        {
            get { return DataModel.HyperlinkKey; }
            set { DataModel.HyperlinkKey = value; }
        }

        public string Author
        {
            get { return DataModel.Author; }
            set { DataModel.Author = value; }
        }

        public string Owner
        {
            get { return DataModel.Owner; }
            set { DataModel.Owner = value; }
        }

        public string AppCategory
        {
            get { return DataModel.Appcategory; }
            set { DataModel.Appcategory = value; }
        }

        public string Keyword
        {
            get { return DataModel.Keyword; }
            set { DataModel.Keyword = value; }
        }

        /// <summary>
        /// The getter reads the model's nullable Status through Value, so reading it while the
        /// model holds no status throws InvalidOperationException; the setter converts the long to
        /// the nullable implicitly.
        /// </summary>
        public long Status
        {
            get { return DataModel.Status.Value; }
            set { DataModel.Status = value; }
        }

        public long ReadOnly
        {
            get { return DataModel.Readonly; }
            set { DataModel.Readonly = value; }
        }

        public long ShareLink
        {
            get { return DataModel.Sharelink; }
            set { DataModel.Sharelink = value; }
        }

        public long IsReconciled
        {
            get { return DataModel.Isreconciled; }
            set { DataModel.Isreconciled = value; }
        }

        public long IsMigrate
        {
            get { return DataModel.Ismigrate; }
            set { DataModel.Ismigrate = value; }
        }

        /// <summary>
        /// Used by GetAttributes and CopyTo so that each new object gets its own injected
        /// dependencies.
        /// </summary>
        [Dependency]
        public Func<VlmLinkAttribute> CreateVcmLinkAttribute { get; set; }

        [Dependency]
        public Func<IDBLinkAttributeRepository> GetDBLinkAttributeRepository { get; set; }

        #region IDbObject

        /// <summary>
        /// The repository result is unwrapped with Value and becomes the new ID, so after an insert
        /// the model carries the generated key.
        /// </summary>
        public void InsertDb()
        {
            ID = GetDBLinkAttributeRepository().AddNew(DataModel).Value;
        }

        /// <summary>
        /// Deletes by the model's current key, then overwrites ID with the value the repository
        /// returns.
        /// </summary>
        public void DeleteDb()
        {
            ID = GetDBLinkAttributeRepository().Delete(DataModel.LinkattributeKey).Value;
        }

        public void UpdateDb()
        {
            ID = GetDBLinkAttributeRepository().Update(DataModel).Value;
        }

        /// <summary>
        /// Every column except LINKATTRIBUTE_KEY is read, so ID keeps whatever key the model
        /// already held. A DBNull in a numeric column makes Convert.ToInt64 throw
        /// InvalidCastException, while a DBNull text column becomes an empty string.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            HyperLinkKey = Convert.ToInt64(row["HYPERLINK_KEY"]);
            Author = Convert.ToString(row["AUTHOR"]);
            Owner = Convert.ToString(row["OWNER"]);
            AppCategory = Convert.ToString(row["APPCATEGORY"]);
            Keyword = Convert.ToString(row["KEYWORD"]);
            Status = Convert.ToInt64(row["STATUS"]);
            ReadOnly = Convert.ToInt64(row["READONLY"]);
            ShareLink = Convert.ToInt64(row["SHARELINK"]);
            IsReconciled = Convert.ToInt64(row["ISRECONCILED"]);
            IsMigrate = Convert.ToInt64(row["ISMIGRATE"]);
        }

        /// <summary>
        /// The reverse of Db2Object, but it also includes the key, under the same upper-case column
        /// names.
        /// </summary>
        public Hashtable Object2Db()
        {
            Hashtable table = new Hashtable();
            table["LINKATTRIBUTE_KEY"] = ID;
            table["HYPERLINK_KEY"] = HyperLinkKey;
            table["AUTHOR"] = Author;
            table["OWNER"] = Owner;
            table["APPCATEGORY"] = AppCategory;
            table["KEYWORD"] = Keyword;
            table["STATUS"] = Status;
            table["READONLY"] = ReadOnly;
            table["SHARELINK"] = ShareLink;
            table["ISRECONCILED"] = IsReconciled;
            table["ISMIGRATE"] = IsMigrate;

            return table;
        }

        #endregion IDbObject

        /// <summary>
        /// Only the first returned row is used. The result is a two-element array of a found flag
        /// and the author, for example {true, author} when a row exists and {false, ""} when the
        /// table is empty.
        /// </summary>
        public object[] GetLinkAuthor(long hyperlinkKey)
        {
            DataSet ds = GetDBLinkAttributeRepository().GetLinkAuthor(hyperlinkKey);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count == 0) return new object[] { false, string.Empty };

            DataRow row = rows[0];
            return new object[] { true, Convert.ToString(row["AUTHOR"]) };
        }

        /// <summary>
        /// Same shape and empty-table result as GetLinkAuthor, but reads the OWNER column.
        /// </summary>
        public object[] GetLinkOwner(long hyperlinkKey)
        {
            DataSet ds = GetDBLinkAttributeRepository().GetLinkOwner(hyperlinkKey);

            DataRowCollection rows = ds.Tables[0].Rows;
            if (rows.Count == 0) return new object[] { false, string.Empty };

            DataRow row = rows[0];
            return new object[] { true, Convert.ToString(row["OWNER"]) };
        }

        private void SetMember(LmLinkattribute attribute)
        {
            DataModel = attribute;
        }

        /// <summary>
        /// The whole model is replaced with the argument before inserting, so earlier property
        /// values on this instance are discarded; the return value is the key the repository
        /// assigned.
        /// </summary>
        public long InsertLinkAttrInfo(LmLinkattribute attribute)
        {
            SetMember(attribute);
            InsertDb();
            return ID;
        }

        /// <summary>
        /// This function is to update HYPERLINKATTRIBUTE SQL Table using new attribute
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public bool UpdateLinkAttrInfo(LmLinkattribute attribute)
        {
            // Success is judged by the value Update returns into ID: a result of 0 yields false.
            SetMember(attribute);
            UpdateDb();
            return ID != 0;
        }

        /// <summary>
        /// This function is to update Link Status in HYPERLINKATTRIBUTE SQL Table
        /// </summary>
        /// <param name="hyperlinkKey"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateLinkStatus(long hyperlinkKey, long status)
        {
            // Convert.ToBoolean turns a numeric result of 0 into false and any other number into
            // true; the two methods below handle their results the same way.
            object result = GetDBLinkAttributeRepository().UpdateLinkStatus(hyperlinkKey, status);
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// This function is to update Link Migration Status in HYPERLINKATTRIBUTE SQL Table
        /// </summary>
        /// <param name="hyperlinKey"></param>
        /// <param name="migrate"></param>
        /// <returns></returns>
        public bool UpdateMigrationStatus(long hyperlinKey, long migrate)
        {
            object result = GetDBLinkAttributeRepository().UpdateMigrationStatus(hyperlinKey, migrate);
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// This function is to update Link Reconcile Status in HYPERLINKATTRIBUTE SQL Table
        /// </summary>
        /// <param name="hyperlinKey"></param>
        /// <param name="reconciled"></param>
        /// <returns></returns>
        public bool UpdateReconcileStatus(long hyperlinKey, long reconciled)
        {
            object result = GetDBLinkAttributeRepository().UpdateReconcileStatus(hyperlinKey, reconciled);
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// This function is to get attributes from HYPERLINKATTRIBUTE SQL Table
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public IAttribute[] GetAttributes(ILink link)
        {
            // Queries by the link's ID and turns each row into a separate factory-created
            // instance; an empty result gives an empty array rather than null.
            DataSet ds = GetDBLinkAttributeRepository().GetAttributes(link.ID);

            ArrayList list = new ArrayList();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                VlmLinkAttribute linkAtt = CreateVcmLinkAttribute();
                linkAtt.Db2Object(row);

                list.Add(linkAtt);
            }
            return (IAttribute[])list.ToArray(typeof(IAttribute));
        }

        /// <summary>
        /// Copies this attribute's values under the given link's key and inserts them as a new row.
        /// ID is not copied, so the copy gets its own key from InsertDb, and this instance is left
        /// unchanged.
        /// </summary>
        public virtual void CopyTo(ILink link)
        {
            VlmLinkAttribute copy = CreateVcmLinkAttribute();
            copy.HyperLinkKey = link.ID;
            copy.Author = Author;
            copy.Owner = Owner;
            copy.AppCategory = AppCategory;
            copy.Keyword = Keyword;
            copy.Status = Status;
            copy.ReadOnly = ReadOnly;
            copy.ShareLink = ShareLink;
            copy.IsReconciled = IsReconciled;
            copy.IsMigrate = IsMigrate;

            // insert into linkattribute table
            copy.InsertDb();
        }

        #region IWCFObject

        /// <summary>
        /// Builds a new model from the row through the ConvertToModel extension and leaves this
        /// instance's DataModel untouched.
        /// </summary>
        public LmLinkattribute Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmLinkattribute>();
        }
        #endregion IWCFObject
    }
}
