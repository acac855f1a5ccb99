using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Base;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A link a user keeps as favorite: one velvovo_favorite row, scoped by user and product. A
    /// deleted favorite keeps its row, flagged through IsDeleted. A public favorite is listed by
    /// product and access type to every user, a private one to its owner only.
    /// </summary>
    public class Favorite : NameObject, IFavorite
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string Columns = "favoritekey, title, link, lastupdate, lastcheckdate, isdeleted, userkey, accesstype, productkey";

        private IProducts _product;
        private IUser _user;

        [Dependency]
        public Func<IFavorite> CreateFavorite { get; set; }

        [Dependency]
        public Func<IProducts> CreateProducts { get; set; }

        [Dependency]
        public Func<IUser> CreateUser { get; set; }

        public VelvovoFavorite DataModel { get; set; } = new VelvovoFavorite();

        #region Properties

        public override long ID
        {
            get => DataModel.FavoriteKey;
            set => DataModel.FavoriteKey = value;
        }

        public override string Name
        {
            get => DataModel.Title;
            set => DataModel.Title = value;
        }

        public string Title
        {
            get => DataModel.Title;
            set => DataModel.Title = value;
        }

        public string Link
        {
            get => DataModel.Link;
            set => DataModel.Link = value;
        }

        public DateTime LastUpdate
        {
            get => DataModel.Lastupdate ?? DateTime.MinValue;
            set => DataModel.Lastupdate = value;
        }

        public DateTime LastCheckDate
        {
            get => DataModel.Lastcheckdate ?? DateTime.MinValue;
            set => DataModel.Lastcheckdate = value;
        }

        public int IsDeleted
        {
            get => DataModel.Isdeleted ?? 0;
            set => DataModel.Isdeleted = value;
        }

        public FavoritesAccessType AccessType
        {
            get => (FavoritesAccessType)(DataModel.AccessType ?? 0);
            set => DataModel.AccessType = (long)value;
        }

        /// <summary>
        /// Read from the product key on first use.
        /// </summary>
        public IProducts Product
        {
            get
            {
                if (_product == null && DataModel.ProductKey.HasValue)
                    _product = CreateProducts().GetProductById(DataModel.ProductKey.Value);
                return _product;
            }
            set
            {
                _product = value;
                DataModel.ProductKey = value == null ? null : (int)value.ID;
            }
        }

        /// <summary>
        /// Read from the user key on first use.
        /// </summary>
        public IUser User
        {
            get
            {
                if (_user == null && DataModel.UserKey != 0)
                    _user = CreateUser().GetUser(DataModel.UserKey, true);
                return _user;
            }
            set
            {
                _user = value;
                DataModel.UserKey = value?.ID ?? 0;
            }
        }

        #endregion

        #region Lists

        /// <summary>
        /// The user's own favorites, public and private; with checkProductSpecific, only those of
        /// the user's product. The favorites business edits and deletes only what this lists.
        /// </summary>
        public CollectionBase GetFavorites(IUser user, bool checkProductSpecific)
        {
            string sql = $"SELECT {Columns} FROM velvovo_favorite WHERE isdeleted = 0 AND userkey = ?";
            var values = new List<object> { user.ID };
            if (checkProductSpecific)
            {
                sql += " AND productkey = ?";
                values.Add(user.ProductId);
            }
            return ToFavorites(user, Query(nameof(GetFavorites), sql + " ORDER BY title", values.ToArray()));
        }

        /// <summary>
        /// The favorites of one product and access type that the user sees: private ones only
        /// when they are the user's own.
        /// </summary>
        public CollectionBase GetFavorites(IUser user, long pid, long accesstype)
        {
            string sql = $"SELECT {Columns} FROM velvovo_favorite WHERE isdeleted = 0 AND productkey = ? AND accesstype = ? AND (userkey = ? OR accesstype = ?) ORDER BY title";
            return ToFavorites(user, Query(nameof(GetFavorites), sql, pid, accesstype, user.ID, (long)FavoritesAccessType.Public));
        }

        private CollectionBase ToFavorites(IUser user, DataTable table)
        {
            var favorites = new ArrayList();
            foreach (DataRow row in table.Rows)
            {
                IFavorite favorite = CreateFavorite();
                favorite.Data2Object(row);
                if (favorite.DataModel.UserKey == user.ID)
                    favorite.User = user;
                favorites.Add(favorite);
            }
            return new FavoriteCollection(favorites);
        }

        /// <summary>
        /// The favorites as read, in list order.
        /// </summary>
        private class FavoriteCollection : CollectionBase
        {
            public FavoriteCollection(ICollection favorites)
            {
                InnerList.AddRange(favorites);
            }
        }

        #endregion

        #region IWCFObject

        public VelvovoFavorite Data2Object(DataRow row)
        {
            DataModel = new VelvovoFavorite
            {
                FavoriteKey = Convert.ToInt64(row[FavoriteColumn.FavoriteKey.ToLowerInvariant()]),
                Title = row[FavoriteColumn.Title.ToLowerInvariant()] as string,
                Link = row[FavoriteColumn.Link.ToLowerInvariant()] as string,
                Lastupdate = row[FavoriteColumn.LastUpdate.ToLowerInvariant()] as DateTime?,
                Lastcheckdate = row[FavoriteColumn.LastCheckDate.ToLowerInvariant()] as DateTime?,
                Isdeleted = row[FavoriteColumn.IsDeleted.ToLowerInvariant()] == DBNull.Value ? 0 : Convert.ToInt32(row[FavoriteColumn.IsDeleted.ToLowerInvariant()]),
                UserKey = Convert.ToInt64(row[FavoriteColumn.UserKey.ToLowerInvariant()]),
                AccessType = row[FavoriteColumn.AccessType.ToLowerInvariant()] == DBNull.Value ? null : Convert.ToInt64(row[FavoriteColumn.AccessType.ToLowerInvariant()]),
                ProductKey = row[FavoriteColumn.ProductKey.ToLowerInvariant()] == DBNull.Value ? null : Convert.ToInt32(row[FavoriteColumn.ProductKey.ToLowerInvariant()])
            };
            _product = null;
            _user = null;
            return DataModel;
        }

        /// <summary>
        /// Stamps LastUpdate with the time of the insert; a new favorite has not been checked yet.
        /// </summary>
        public void InsertDb()
        {
            LastUpdate = DateTime.Now;
            object key = Scalar(nameof(InsertDb),
                "INSERT INTO velvovo_favorite (title, link, lastupdate, isdeleted, userkey, accesstype, productkey) VALUES (?, ?, ?, 0, ?, ?, ?) RETURNING favoritekey",
                Title, Link, LastUpdate, DataModel.UserKey, DataModel.AccessType, DataModel.ProductKey);
            ID = Convert.ToInt64(key);
            if (Log.IsDebugEnabled) Log.Debug("Favorite " + ID + " added for user " + DataModel.UserKey);
        }

        public void UpdateDb()
        {
            LastUpdate = DateTime.Now;
            Scalar(nameof(UpdateDb), "UPDATE velvovo_favorite SET title = ?, link = ?, lastupdate = ?, accesstype = ?, productkey = ? WHERE favoritekey = ?",
                Title, Link, LastUpdate, DataModel.AccessType, DataModel.ProductKey, ID);
        }

        /// <summary>
        /// Flags the row as deleted; it is not removed.
        /// </summary>
        public void DeleteDb()
        {
            Scalar(nameof(DeleteDb), "UPDATE velvovo_favorite SET isdeleted = 1, lastupdate = ? WHERE favoritekey = ?", DateTime.Now, ID);
            IsDeleted = 1;
        }

        #endregion

        #region DB access

        private static DataTable Query(string methodName, string sql, params object[] values)
        {
            using (var access = new FavoriteDBAccess())
                return access.Query(methodName, sql, values);
        }

        private static object Scalar(string methodName, string sql, params object[] values)
        {
            using (var access = new FavoriteDBAccess())
                return access.Scalar(methodName, sql, values);
        }

        /// <summary>
        /// The velvovo_favorite table through the DB access of the other tables; "?" markers take
        /// the values in order.
        /// </summary>
        private class FavoriteDBAccess : DBAccess
        {
            public override string Name => "FAVORITE";

            public DataTable Query(string methodName, string sql, object[] values)
            {
                return QueryTable(methodName, sql, "Favorite", values);
            }

            public object Scalar(string methodName, string sql, object[] values)
            {
                return TrsGenericConnectCommand1Param<object, object[]>(methodName, CommandType.Text, sql, (cmd, param) =>
                {
                    for (int i = 0; i < param.Length; i++)
                    {
                        OleDbType type = param[i] is string ? OleDbType.VarWChar : param[i] is DateTime ? OleDbType.Date : OleDbType.BigInt;
                        cmd.Parameters.Add("p" + i, type).Value = param[i] ?? DBNull.Value;
                    }
                    return ExecuteScalarQueryDelegate(cmd);
                }, values);
            }
        }

        #endregion
    }
}
