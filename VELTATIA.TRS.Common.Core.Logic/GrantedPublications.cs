using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The access a user or group holds on a publication. Rights are entries on the publication
    /// (pOBJECTPUBLISHING) or on the explorer nodes above it (pOBJECTGRANTEDPUBLICATIONS: its
    /// publication type, product, category, and the root with key 0); the most specific entry of a
    /// security object counts, and a user's rights are merged with those of its groups. A
    /// publication is granted when the rights hold any of the read, modify and delete access (Browse).
    /// </summary>
    public class GrantedPublications : GrantedObject, IGrantedPublications
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IPublication _publication;

        [InjectionConstructor]
        public GrantedPublications()
        {
            TargetObjectType = ObjectType.pOBJECTPUBLISHING;
        }

        public GrantedPublications(IPublication publication, IPrivileges privileges) : this()
        {
            Publication = publication;
            Privileges = privileges;
        }

        #region Dependencies

        [Dependency]
        public Func<IPublication> CreatePublication { get; set; }

        [Dependency]
        public Func<IGrantedPublications> CreateGrantedPublications { get; set; }

        [Dependency]
        public Func<IPublicationType> CreatePublicationType { get; set; }

        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        [Dependency]
        public Func<ICategory> CreateCategory { get; set; }

        [Dependency]
        public Func<IDBPublicationRepository> GetDBPublicationRepository { get; set; }

        [Dependency]
        public Func<IDBExplorerRepository> GetDBExplorerRepository { get; set; }

        [Dependency]
        public Func<IProducts> GetProductsService { get; set; }

        #endregion

        public IPublication Publication
        {
            get { return _publication; }
            set
            {
                _publication = value;
                Object = value;
                TargetObjectType = ObjectType.pOBJECTPUBLISHING;
            }
        }

        public override string ToString()
        {
            return Publication?.Name ?? string.Empty;
        }

        /// <summary>
        /// The key of the Publisher product, under which the publication entries are kept; 0 when
        /// the product is unknown.
        /// </summary>
        protected virtual long PublisherProductId
        {
            get { return GetProductsService?.Invoke()?.GetProductByName(TrsProducts.Publisher.ToString())?.ID ?? 0L; }
        }

        /// <summary>
        /// The product the entries are written and read under: the Publisher product unless another
        /// is given (the grant of a new publication gives none).
        /// </summary>
        public override long ProductID
        {
            get
            {
                if (base.ProductID <= 0L)
                    base.ProductID = PublisherProductId;
                return base.ProductID;
            }
            set { base.ProductID = value; }
        }

        #region Privilege data

        public DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long pubId, long pubtypeId, long productId, long catId)
        {
            return GetDBPublicationRepository().GetAllPrivilges(secu.ID, combined && secu is IUser, pubId, pubtypeId, productId, catId);
        }

        public DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, IPublication pub)
        {
            long[] keys = KeysOf(pub);
            return GetAllPrivilgeDataSet(secu, combined, keys[3], keys[2], keys[1], keys[0]);
        }

        public IPublication GetPublication(long pubId)
        {
            return CreatePublication().Open(pubId);
        }

        #endregion

        #region Privileges

        /// <summary>
        /// The rights of the user on the object (category, product, publication type or
        /// publication), its groups' included; with zero2Null, rights granting nothing are null.
        /// </summary>
        public IPrivileges GetGrantedPrivilege(ISecurityObject user, object obj, bool zero2Null)
        {
            long[] keys = KeysOf(obj);
            DataSet dsPriv = GetAllPrivilgeDataSet(user, true, keys[3], keys[2], keys[1], keys[0]);
            IPrivileges privileges = GetGrantedPrivilege(dsPriv, user, obj);
            if (zero2Null && privileges != null && privileges.GetPrivilegeFlag(typeof(AccessPrivileges)) == 0L)
                return null;
            return privileges;
        }

        public IPrivileges GetGrantedPrivilege(DataSet dsPriv, ISecurityObject user, object obj)
        {
            return GetCombinedPrivilege(dsPriv, user, KeysOf(obj));
        }

        /// <summary>
        /// Puts the rights of the deepest level given (publication, else type, product, category)
        /// in the table under its key; a level not given is null, and one given as DBNull (a tree
        /// row that ends above it) adds nothing.
        /// </summary>
        public void AddPrivilege(IDictionary<long, IPrivileges> table, DataSet dsPriv, ISecurityObject user, object oCat, object oProduct, object oPubType, object oPub)
        {
            long[] keys = { KeyOf(oCat), KeyOf(oProduct), KeyOf(oPubType), KeyOf(oPub) };
            int level = Array.FindLastIndex(new[] { oCat, oProduct, oPubType, oPub }, o => o != null);
            if (level < 0 || keys[level] <= 0L || table.ContainsKey(keys[level]))
                return;
            for (int i = level + 1; i < keys.Length; i++)
                keys[i] = -1L;
            table[keys[level]] = GetCombinedPrivilege(dsPriv, user, keys);
        }

        /// <summary>
        /// The rights of the user on every node of the publication tree, one table per level.
        /// </summary>
        public void GetCombinePrivilegeTable(ISecurityObject user, out IDictionary<long, IPrivileges> categoryTable, out IDictionary<long, IPrivileges> productTable, out IDictionary<long, IPrivileges> pubtypeTable, out IDictionary<long, IPrivileges> pubTable)
        {
            categoryTable = new Dictionary<long, IPrivileges>();
            productTable = new Dictionary<long, IPrivileges>();
            pubtypeTable = new Dictionary<long, IPrivileges>();
            pubTable = new Dictionary<long, IPrivileges>();

            DataSet dsPriv = GetPrivilegeDataSet(user, true);
            foreach (DataRow row in GetDBExplorerRepository().GetPublicationTree(true, false).Tables[0].Rows)
            {
                AddPrivilege(categoryTable, dsPriv, user, row["categorykey"], null, null, null);
                AddPrivilege(productTable, dsPriv, user, row["categorykey"], row["productkey"], null, null);
                AddPrivilege(pubtypeTable, dsPriv, user, row["categorykey"], row["productkey"], row["pubtypekey"], null);
                AddPrivilege(pubTable, dsPriv, user, row["categorykey"], row["productkey"], row["pubtypekey"], row["publicationkey"]);
            }
        }

        #endregion

        #region Granted publications

        /// <summary>
        /// The publication with its rights when the user is granted it, else null.
        /// </summary>
        public IGrantedPublications GetGrantedPublication(ISecurityObject user, bool combined, long pubId)
        {
            DataSet tree = GetDBExplorerRepository().GetPublicationTreeByPublicationId(pubId, true, false);
            DataSet dsPriv = GetPrivilegeDataSet(user, combined);
            foreach (DataRow row in tree.Tables[0].Rows)
            {
                if (KeyOf(row["publicationkey"]) == pubId)
                    return Granted(row, dsPriv, user, combined);
            }
            return null;
        }

        /// <summary>
        /// The publications (not deleted) the user is granted, each with its rights and its
        /// publication type, product and category.
        /// </summary>
        public CollectionBase GetGrantedPublications(ISecurityObject user, bool combined, bool coreColumnOnly = false)
        {
            GrantedPublicationsCollection result = new GrantedPublicationsCollection();
            DataSet dsPriv = GetPrivilegeDataSet(user, combined);
            foreach (DataRow row in GetDBExplorerRepository().GetPublicationTree(true, !coreColumnOnly).Tables[0].Rows)
            {
                if (KeyOf(row["publicationkey"]) <= 0L)
                    continue;
                IGrantedPublications granted = Granted(row, dsPriv, user, combined);
                if (granted != null)
                    result.Add(granted);
            }
            return result;
        }

        private IGrantedPublications Granted(DataRow row, DataSet dsPriv, ISecurityObject user, bool combined)
        {
            long[] keys = { KeyOf(row["categorykey"]), KeyOf(row["productkey"]), KeyOf(row["pubtypekey"]), KeyOf(row["publicationkey"]) };
            IPrivileges privileges = combined ? GetCombinedPrivilege(dsPriv, user, keys) : GetPrivilege(dsPriv, user.ID, keys);
            if (privileges == null || !privileges.GetPrivilege(AccessPrivileges.Browse))
                return null;

            ICategory category = CreateCategory();
            category.ID = keys[0];
            category.Name = Convert.ToString(row["category"]);
            IProduct product = CreateProduct();
            product.ID = keys[1];
            product.Name = Convert.ToString(row["product"]);
            product.Category = category;
            IPublicationType pubType = CreatePublicationType();
            pubType.ID = keys[2];
            pubType.Name = Convert.ToString(row["pubtype"]);
            pubType.Product = product;
            IPublication publication = CreatePublication();
            if (row.Table.Columns.Contains("publicationname"))
                publication.DataModel = publication.Data2Object(row);
            publication.ID = keys[3];
            publication.Name = Convert.ToString(row["publication"]);
            publication.PublicationType = pubType;
            publication.Privileges = privileges;

            IGrantedPublications granted = CreateGrantedPublications();
            granted.Publication = publication;
            granted.Privileges = privileges;
            granted.ProductID = ProductID;
            return granted;
        }

        #endregion

        #region Helpers

        private DataSet GetPrivilegeDataSet(ISecurityObject user, bool combined)
        {
            return GetGrantedObjectDataSet(user, combined, ProductID, ObjectType.pOBJECTGRANTEDPUBLICATIONS, ObjectType.pOBJECTPUBLISHING);
        }

        /// <summary>
        /// The user's own rights merged with those of each of its groups (a user only); null when
        /// none of them has an entry on the chain.
        /// </summary>
        private IPrivileges GetCombinedPrivilege(DataSet dsPriv, ISecurityObject user, long[] keys)
        {
            IPrivileges privileges = GetPrivilege(dsPriv, user.ID, keys);
            if (!(user is IUser))
                return privileges;

            Privileges combiner = new Privileges();
            foreach (ISecurityObject group in user.GetRelations(true))
            {
                IPrivileges groupPrivileges = GetPrivilege(dsPriv, group.ID, keys);
                if (groupPrivileges != null)
                    privileges = privileges == null ? groupPrivileges : combiner.CombinePrivilege(typeof(AccessPrivileges), privileges, groupPrivileges);
            }
            return privileges;
        }

        /// <summary>
        /// The entry of the security object on the most specific level of the chain (category,
        /// product, type, publication keys; -1 for a level not there): the publication, its type,
        /// product, category, then the root.
        /// </summary>
        private IPrivileges GetPrivilege(DataSet dsPriv, long secu, long[] keys)
        {
            if (dsPriv == null || dsPriv.Tables.Count == 0)
                return null;
            IPrivileges privileges = null;
            if (keys[3] > 0L)
                privileges = GetGrantedPrivilege(dsPriv, (int)ObjectType.pOBJECTPUBLISHING, keys[3], secu);
            for (int level = 2; privileges == null && level >= -1; level--)
            {
                long key = level < 0 ? 0L : keys[level];
                if (level < 0 || key > 0L)
                    privileges = GetGrantedPrivilege(dsPriv, (int)ObjectType.pOBJECTGRANTEDPUBLICATIONS, key, secu);
            }
            return privileges;
        }

        /// <summary>
        /// The category, product, type and publication keys of the object and the objects above
        /// it; -1 for a level it does not have.
        /// </summary>
        private static long[] KeysOf(object obj)
        {
            long[] keys = { -1L, -1L, -1L, -1L };
            IPublicationType pubType = null;
            IProduct product = null;
            ICategory category = null;
            if (obj is IPublication publication)
            {
                keys[3] = publication.ID;
                pubType = publication.PublicationType;
            }
            pubType = pubType ?? obj as IPublicationType;
            if (pubType != null)
            {
                keys[2] = pubType.ID;
                product = pubType.Product;
            }
            product = product ?? obj as IProduct;
            if (product != null)
            {
                keys[1] = product.ID;
                category = product.Category;
            }
            category = category ?? obj as ICategory;
            if (category != null)
                keys[0] = category.ID;
            return keys;
        }

        private static long KeyOf(object value)
        {
            return value == null || value == DBNull.Value ? -1L : Convert.ToInt64(value);
        }

        #endregion
    }
}
