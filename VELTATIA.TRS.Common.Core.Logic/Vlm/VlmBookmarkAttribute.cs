/*
 * Wraps one bookmark-attribute row in an LmBookmarkattribute model. Every property reads and
 * writes DataModel, so the model is the only state, and ID is its AttributeKey. Database work goes
 * through the repository returned by the injected factory, which Unity must set through the
 * Dependency properties before any database method runs. The service methods either load a model
 * into DataModel and then insert or update it, or pass a bookmark key straight to the repository
 * and convert what it returns. GetAttributes and CopyTo build separate instances with the injected
 * object factory, either mapping rows through Db2Object or copying values before inserting.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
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
    public class VlmBookmarkAttribute : IdObject, IDbObject, IAttribute, IWCFObject<LmBookmarkattribute>
    {
        public long _bookmarkKey;
        public string _author;
        public string _owner;
        public string _appCategory;
        public string _keyword;
        public long _status;
        public long _shared;
        public long _isReconciled;
        public long _isMigrate;

        /// <summary>
        /// Backing store for every property; the Insert and Update service methods replace it
        /// wholesale, which replaces all field values at once.
        /// </summary>
        public LmBookmarkattribute DataModel { get; set; } = new LmBookmarkattribute();

        public enum Command
        {
            GetAttributes
        }

        [InjectionConstructor]
        public VlmBookmarkAttribute()
        {
        }

        #region Properties
        /// <summary>
        /// ID is the model's AttributeKey, so when InsertDb and UpdateDb assign ID they overwrite
        /// that key with the repository's returned value.
        /// </summary>
        public override long ID
        {
            get { return DataModel.AttributeKey; }
            set { DataModel.AttributeKey = value; }
        }

        public long BookmarkKey
        {
            get { return DataModel.BookmarkKey; }
            set { DataModel.BookmarkKey = value; }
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

        public long Status
        {
            get { return DataModel.Status; }
            set { DataModel.Status = value; }
        }

        public long Shared
        {
            get { return DataModel.Shared; }
            set { DataModel.Shared = value; }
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
        #endregion Properties

        #region Dependeny
        /// <summary>
        /// Each database method invokes this factory to get the repository it works with.
        /// </summary>
        [Dependency]
        public Func<IDBBookmarkAttributeRepository> GetDBBookmarkAttributeRepository { get; set; }

        /// <summary>
        /// Used by GetAttributes and CopyTo to get separate instances, so this object's own
        /// DataModel is left as it is.
        /// </summary>
        [Dependency]
        public Func<VlmBookmarkAttribute> CreateVcmBookmarkAttribute { get; set; }
        #endregion Dependency

        #region Db Access
        public void InsertDb()
        {
            // The key the repository returns becomes ID, which gives this object the new row's
            // AttributeKey.
            ID = GetDBBookmarkAttributeRepository().AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
            // Deletes by AttributeKey alone; the other fields play no part.
            GetDBBookmarkAttributeRepository().Delete(DataModel.AttributeKey);
        }

        public void UpdateDb()
        {
            // ID takes the value Update returns; UpdateBookmarkAttrInfo treats a zero here as
            // failure.
            ID = GetDBBookmarkAttributeRepository().Update(DataModel).Value;
        }
        #endregion Db Access

        #region Mapping
        /// <summary>
        /// ATTRIBUTE_KEY is read into ID, so the mapped object addresses its own row.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            ID = Convert.ToInt64(row["ATTRIBUTE_KEY"]);
            BookmarkKey = Convert.ToInt64(row["BOOKMARK_KEY"]);
            // Convert.ToString turns a DBNull column into an empty string, but Convert.ToInt64
            // throws on DBNull, so the numeric columns must hold values.
            Author = Convert.ToString(row["AUTHOR"]);
            Owner = Convert.ToString(row["OWNER"]);
            AppCategory = Convert.ToString(row["APPCATEGORY"]);
            Keyword = Convert.ToString(row["KEYWORD"]);
            Status = Convert.ToInt64(row["STATUS"]);
            Shared = Convert.ToInt64(row["SHARED"]);
            IsReconciled = Convert.ToInt64(row["ISRECONCILED"]);
            IsMigrate = Convert.ToInt64(row["ISMIGRATE"]);
        }

        /// <summary>
        /// Uses the same column names that Db2Object reads, including ATTRIBUTE_KEY taken from ID.
        /// </summary>
        public Hashtable Object2Db()
        {
            Hashtable ht = new Hashtable();
            ht["ATTRIBUTE_KEY"] = ID;
            ht["BOOKMARK_KEY"] = BookmarkKey;
            ht["AUTHOR"] = Author;
            ht["OWNER"] = Owner;
            ht["APPCATEGORY"] = AppCategory;
            ht["KEYWORD"] = Keyword;
            ht["STATUS"] = Status;
            ht["SHARED"] = Shared;
            ht["ISRECONCILED"] = IsReconciled;
            ht["ISMIGRATE"] = IsMigrate;
            return ht;
        }
        #endregion Mapping

        #region IVlmBookmarkAttributeService

        /// <summary>
        /// Returns a pair: [true, author] from the first row when the query finds any rows,
        /// otherwise [false, empty string]; extra rows are ignored.
        /// </summary>
        public object[] GetBookmarkAuthor(long bookmarkKey)
        {
            DataSet ds = GetDBBookmarkAttributeRepository().GetBookmarkAuthor(bookmarkKey);
            DataRowCollection drc = ds.Tables[0].Rows;
            if (drc.Count > 0)
            {
                DataRow row = drc[0];
                return new object[] { true, Convert.ToString(row["AUTHOR"]) };
            }
            return new object[] { false, string.Empty };
        }

        /// <summary>
        /// Returns the same pair shape as GetBookmarkAuthor, but reads the OWNER column.
        /// </summary>
        public object[] GetBookmarOwner(long bookmarkKey)
        {
            DataSet ds = GetDBBookmarkAttributeRepository().GetBookmarOwner(bookmarkKey);
            DataRowCollection drc = ds.Tables[0].Rows;
            if (drc.Count > 0)
            {
                DataRow row = drc[0];
                return new object[] { true, Convert.ToString(row["OWNER"]) };
            }
            return new object[] { false, string.Empty };
        }

        /// <summary>
        /// The given model becomes DataModel before the insert, and the method returns the key that
        /// InsertDb stored in ID.
        /// </summary>
        public long InsertBookmarkAttrInfo(LmBookmarkattribute bookmarkAttribute)
        {
            DataModel = bookmarkAttribute;
            InsertDb();
            return ID;
        }

        /// <summary>
        /// Success means Update returned a non-zero value; for example, a returned 0 leaves ID at 0
        /// and gives false.
        /// </summary>
        public bool UpdateBookmarkAttrInfo(LmBookmarkattribute info)
        {
            DataModel = info;
            UpdateDb();
            return ID != 0;
        }

        public bool UpdateBookmarkStatus(long bookmarkKey, long status)
        {
            // Convert.ToBoolean turns a null result into false, a numeric 0 into false and any
            // other number into true; the two methods that follow work the same way.
            object result = GetDBBookmarkAttributeRepository().UpdateBookmarkStatus(bookmarkKey, status);
            return Convert.ToBoolean(result);
        }

        public bool UpdateMigrationStatus(long bookmarkKey, long migrate)
        {
            object result = GetDBBookmarkAttributeRepository().UpdateMigrationStatus(bookmarkKey, migrate);
            return Convert.ToBoolean(result);
        }

        public bool UpdateReconcileStatus(long bookmarkKey, long reconciled)
        {
            object result = GetDBBookmarkAttributeRepository().UpdateReconcileStatus(bookmarkKey, reconciled);
            return Convert.ToBoolean(result);
        }

        #endregion IVlmBookmarkAttributeService

        #region ILX020 interface

        /// <summary>
        /// Builds one new instance per row for the link's ID, using the factory and Db2Object;
        /// gives an empty array when the query returns no rows.
        /// </summary>
        public IAttribute[] GetAttributes(ILink link)
        {
            DataSet ds = GetDBBookmarkAttributeRepository().GetAttributes(link.ID);
            ArrayList als = new ArrayList();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                VlmBookmarkAttribute attr = CreateVcmBookmarkAttribute();
                attr.Db2Object(row);
                als.Add(attr);
            }
            // ArrayList.ToArray with typeof(IAttribute) creates an array of that element type, so
            // the cast to IAttribute[] succeeds.
            return (IAttribute[])als.ToArray(typeof(IAttribute));
        }

        ///<summary>
        ///  duplication of this object
        /// </summary>
        ///<param name="link">
        /// copy object to this link object
        /// </param>
        public virtual void CopyTo(ILink link)
        {
            // Copies every field except ID into a new instance tied to the given link and then
            // inserts it, so the copy gets its own AttributeKey from the repository.
            VlmBookmarkAttribute attr = CreateVcmBookmarkAttribute();
            attr.BookmarkKey = link.ID;
            attr.Author = Author;
            attr.Owner = Owner;
            attr.AppCategory = AppCategory;
            attr.Keyword = Keyword;
            attr.Status = Status;
            attr.Shared = Shared;
            attr.IsReconciled = IsReconciled;
            attr.IsMigrate = IsMigrate;
            attr.InsertDb();
        }

        #endregion ILX020 interface
        /// <summary>
        /// Maps a row to a new model through the ConvertToModel extension and, unlike Db2Object,
        /// does not change this object.
        /// </summary>
        public LmBookmarkattribute Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmBookmarkattribute>();
        }
    }
}
