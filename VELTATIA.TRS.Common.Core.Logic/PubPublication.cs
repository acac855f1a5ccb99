using System;
using System.Collections;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// One ipub_publication row, with the publication tree and the publications a user is granted.
    /// </summary>
    public class PubPublication : IdObject, IPubPublication
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBPublicationRepository _dbPublicationRepository;
        private IDBExplorerRepository _dbExplorerRepository;
        private IGrantedObject _grantedObject;
        private IServiceHelper _serviceHelper;

        #region Dependencies

        [Dependency]
        public Func<IPubPublication> GetPubPublication { get; set; }

        [Dependency]
        public Func<IDBPublicationRepository> GetDBPublicationRepository { get; set; }

        protected IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                if (_dbPublicationRepository == null && GetDBPublicationRepository != null)
                {
                    _dbPublicationRepository = GetDBPublicationRepository();
                }
                return _dbPublicationRepository;
            }
        }

        [Dependency]
        public Func<IDBExplorerRepository> GetDBExplorerRepository { get; set; }

        protected IDBExplorerRepository DBExplorerRepository
        {
            get
            {
                if (_dbExplorerRepository == null && GetDBExplorerRepository != null)
                {
                    _dbExplorerRepository = GetDBExplorerRepository();
                }
                return _dbExplorerRepository;
            }
        }

        [Dependency]
        public Func<IGrantedObject> GetGrantedObject { get; set; }

        protected IGrantedObject GrantedObject
        {
            get
            {
                if (_grantedObject == null && GetGrantedObject != null)
                {
                    _grantedObject = GetGrantedObject();
                }
                return _grantedObject;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        #endregion

        #region IWCFObject

        public IpubPublication DataModel { get; set; } = new IpubPublication();

        /// <summary>
        /// The row the publication was read from, when it was read from one.
        /// </summary>
        public DataRow DataRow { get; set; }

        public override long ID
        {
            get => DataModel.PublicationKey;
            set => DataModel.PublicationKey = value;
        }

        /// <summary>
        /// Fills this publication from the row and returns its model; a row that does not convert is
        /// logged and leaves the model unchanged.
        /// </summary>
        public IpubPublication Data2Object(DataRow row)
        {
            try
            {
                DataModel = row.ConvertToModel<IpubPublication>();
                DataRow = row;
            }
            catch (Exception ex)
            {
                Log.Error("Data2Object throws exception", ex);
            }
            return DataModel;
        }

        public void InsertDb()
        {
            ID = DBPublicationRepository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            DBPublicationRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            DBPublicationRepository.Delete(ID);
        }

        #endregion

        #region Privileges

        /// <summary>
        /// The first privilege found, from the most to the least specific level: publication,
        /// publication type, product, category, then the root (key 0). Keys of 0 or below skip
        /// their level.
        /// </summary>
        protected virtual IPrivileges GetPublicationUserPrivilege(DataSet dsPriv, long publicationkey, long pubtypekey, long productkey, long categorykey, long secu)
        {
            IPrivileges pv;
            if (publicationkey > 0L && (pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPublication), publicationkey, secu)) != null)
                return pv;
            if (pubtypekey > 0L && (pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), pubtypekey, secu)) != null)
                return pv;
            if (productkey > 0L && (pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), productkey, secu)) != null)
                return pv;
            if (categorykey > 0L && (pv = GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), categorykey, secu)) != null)
                return pv;
            return GrantedObject.GetGrantedPrivilege(dsPriv, Convert.ToInt32(ObjectType.tmsPubType), 0, secu);
        }

        /// <summary>
        /// The privilege of the security object itself, merged with that of every group a user
        /// belongs to; a missing privilege on either side counts as none.
        /// </summary>
        public virtual IPrivileges GetCombinedPublicationUserPrivilege(DataSet dsPriv, long publicationkey, long pubtypekey, long productkey, long categorykey, ISecurityObject secu)
        {
            IPrivileges privileges = GetPublicationUserPrivilege(dsPriv, publicationkey, pubtypekey, productkey, categorykey, secu.ID);
            if (secu is IUser user)
            {
                Privileges combiner = new Privileges();
                foreach (IGroup relation in user.GetRelations(true))
                {
                    IPrivileges pv = GetPublicationUserPrivilege(dsPriv, publicationkey, pubtypekey, productkey, categorykey, relation.ID);
                    privileges = combiner.CombinePrivilege(typeof(AccessPrivileges),
                        privileges ?? combiner.LoadPrivileges(typeof(AccessPrivileges), 0L),
                        pv ?? combiner.LoadPrivileges(typeof(AccessPrivileges), 0L));
                }
            }
            return privileges;
        }

        #endregion

        #region Publication tree

        public DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn)
        {
            return DBExplorerRepository.GetPublicationTree(bAllTree, bAllPubColumn);
        }

        public DataSet GetPublicationTreeByPublicationId(long publicationId, bool bAllTree, bool bAllPubColumn)
        {
            return DBExplorerRepository.GetPublicationTreeByPublicationId(publicationId, bAllTree, bAllPubColumn);
        }

        /// <summary>
        /// The rows of the publication tree the user may view: the privileges of the explorer nodes
        /// and of the publications are read once, then checked for every publication row.
        /// </summary>
        public DataSet GetGrantedPublicationDataSet(ISecurityObject user, bool combined, bool bAllColumn)
        {
            DataSet tree = GetPublicationTree(true, bAllColumn);
            DataSet granted = tree.Clone();
            if (tree.Tables.Count == 0)
                return granted;

            DataSet dsPriv = GrantedObject.GetGrantedObjectDataSet(user, combined, 0, ObjectType.pOBJECTGRANTEDPUBLICATIONS, ObjectType.pOBJECTPUBLISHING);
            foreach (DataRow row in tree.Tables[0].Rows)
            {
                long pubKey = KeyOf(row, "publicationkey");
                if (pubKey <= 0L)
                    continue;

                long typeKey = KeyOf(row, "pubtypekey"), productKey = KeyOf(row, "productkey"), categoryKey = KeyOf(row, "categorykey");
                IPrivileges privileges = combined
                    ? GetCombinedPublicationUserPrivilege(dsPriv, pubKey, typeKey, productKey, categoryKey, user)
                    : GetPublicationUserPrivilege(dsPriv, pubKey, typeKey, productKey, categoryKey, user.ID);
                if (privileges != null && privileges.GetPrivilege(AccessPrivileges.View))
                {
                    granted.Tables[0].ImportRow(row);
                }
            }
            return granted;
        }

        /// <summary>
        /// The publications the logged-in user may view, each a new publication holding its key,
        /// name and type.
        /// </summary>
        public CollectionBase GetGrantedPubPublications()
        {
            PubPublicationCollection publications = new PubPublicationCollection();
            DataSet ds = GetGrantedPublicationDataSet(ServiceHelper.LoginService.User, true, false);
            if (ds.Tables.Count == 0)
                return publications;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IPubPublication publication = GetPubPublication();
                long typeKey = KeyOf(row, "pubtypekey");
                publication.DataModel = new IpubPublication
                {
                    PublicationKey = KeyOf(row, "publicationkey"),
                    PublicationName = Convert.ToString(row["publication"]),
                    PublicationTypeKey = typeKey > 0L ? typeKey : null
                };
                publications.Add(publication);
            }
            return publications;
        }

        /// <summary>
        /// A key column's value, or -1 when the column is missing or null.
        /// </summary>
        private static long KeyOf(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return -1L;
            return Convert.ToInt64(row[column]);
        }

        #endregion

        public override void Dispose()
        {
            GetDBPublicationRepository = null;
            GetDBExplorerRepository = null;
            _grantedObject?.Dispose();
            _grantedObject = null;
        }
    }
}
