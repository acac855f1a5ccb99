using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;
using VELTATIA.TRS.ISM.Admin.Logic.Panels;
using log4net;
using System;
using System.Collections.Generic;
using System.Composition;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Builds the publication access tree for one user or group and saves the rights chosen on its
    /// nodes. Tree levels are category, product, publication type and publication, below a
    /// synthetic "All" root with ID 0.
    /// </summary>
    public class PublisherAccessLogic : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PubAccessPanelLogic _pubAccessPanelLogic;

        [Dependency]
        public Func<PubAccessPanelLogic> GetPubAccessPanelLogic { get; set; }

        /// <summary>
        /// Resolved lazily on first use and then cached. It stays null while GetPubAccessPanelLogic
        /// is unset.
        /// </summary>
        protected PubAccessPanelLogic PubAccessPanelService
        {
            get
            {
                if (_pubAccessPanelLogic == null && GetPubAccessPanelLogic != null)
                {
                    _pubAccessPanelLogic = GetPubAccessPanelLogic();
                }
                return _pubAccessPanelLogic;
            }
        }

        [Dependency]
        public Func<GrantedPublications> GetGrantedPublicationsService { get; set; }

        [Dependency]
        public Func<GrantedObject> CreateGrantedObject { get; set; }

        [Dependency]
        public Func<IGrantedPublications> CreateGrantedPublications { get; set; }

        [Dependency]
        public Func<Type, Object> CreateObject { get; set; }

        /// <summary>
        /// The list for the privilege filter. Its first entry, -3 "All", is a filter value only and
        /// is not an ItemPrivilege member.
        /// </summary>
        public async Task<IList<KeyValuePair<long, string>>> GetPrivileges()
        {
            return await Task.FromResult(new List<KeyValuePair<long, String>>
            {
                new KeyValuePair<long, String>(-3L, "All"),
                new KeyValuePair<long, String>((long)ItemPrivilege.Denied, ItemPrivilege.Denied.ToString()),
                new KeyValuePair<long, String>((long)ItemPrivilege.NotSet, ItemPrivilege.NotSet.ToString()),
                new KeyValuePair<long, String>((long)ItemPrivilege.Browse, ItemPrivilege.Browse.ToString()),
                new KeyValuePair<long, String>((long)ItemPrivilege.Modify, ItemPrivilege.Modify.ToString()),
                new KeyValuePair<long, String>((long)ItemPrivilege.Create, ItemPrivilege.Create.ToString()),
                new KeyValuePair<long, String>((long)ItemPrivilege.Owner, ItemPrivilege.Owner.ToString())
            });
        }

        public async Task<NodeModel> GetPublicationTreeNodes(UserGroupType securityType, string securityKey, long productId, bool isCombinedPrivileges)
        {
            ISecurityObject secuObj = GetSecurityObject(securityType, securityKey);
            // Rights for category, product and type nodes are read under
            // pOBJECTGRANTEDPUBLICATIONS, and rights for publications under pOBJECTPUBLISHING.
            // Both kinds are loaded in one set.
            DataSet dsPriv = PubAccessPanelService.GetGrantedObjectService().GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId, ObjectType.pOBJECTGRANTEDPUBLICATIONS, ObjectType.pOBJECTPUBLISHING);
            DataSet dsTree = PubAccessPanelService.GetPubPublicationService().GetPublicationTree(true, false);
            // The root category with ID 0 also gets its rights looked up, so a grant on ID 0 shows
            // on "All".
            var category = new Category { ID = 0, Name = "All" };
            var root = new NodeModel(category);
            SetNodeModel(dsPriv, ref root, secuObj, category, productId, isCombinedPrivileges);

            // Each row is one publication with its whole path. Rows sharing a category, product or
            // type reuse the node built for an earlier row. A null key stops the path at that
            // level, because FindTreeNode returns null and every deeper call returns null too.
            foreach (DataRow row in dsTree.Tables[0].Rows)
            {
                var catNode = FindTreeNode(dsPriv, root, secuObj, isCombinedPrivileges, row["categorykey"], row["category"], productId, typeof(Category));
                var proNode = FindTreeNode(dsPriv, catNode, secuObj, isCombinedPrivileges, row["productkey"], row["product"], productId, typeof(Product));
                var typeNode = FindTreeNode(dsPriv, proNode, secuObj, isCombinedPrivileges, row["pubtypekey"], row["pubtype"], productId, typeof(PublicationType));
                var pubNode = FindTreeNode(dsPriv, typeNode, secuObj, isCombinedPrivileges, row["publicationkey"], row["publication"], productId, typeof(Publication));
            }
            return await Task.FromResult(root);
        }

        public async Task<IList<NodeModel>> UpdateAccessPrivileges(UserGroupType securityType, string securityKey, long productId, ItemPrivilege itemPrivilege,
            IList<GrantedObjectModel> grantedObjects, IList<PrivilegeModel> accessPrivileges, bool isCombinedPrivileges)
        {
            List<NodeModel> nodes = new List<NodeModel>();
            ISecurityObject secuObj = GetSecurityObject(securityType, securityKey);
            IProducts product = GetProducts().GetProductById(productId);

            // The result here is discarded. The following call fetches the service again.
            PubAccessPanelService.GetGrantedObjectService();
            DataSet dsPriv = PubAccessPanelService.GetGrantedObjectService().GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId, ObjectType.pOBJECTGRANTEDPUBLICATIONS, ObjectType.pOBJECTPUBLISHING);
            // Runs eagerly through ToList, so nodes is filled before the save. Each posted object
            // is rebuilt as its typed entity, parents included, and keeps the rights it holds now.
            IList<IGrantedObject> accessList = grantedObjects.Select(s =>
            {
                IGrantedObject granted = CreateGrantedObject();
                var obj = s.Object as ObjectModel;
                if (obj.TypeName == typeof(Publication).Name)
                {
                    granted.Object = ConvertToObject<Publication>(obj);
                }
                else if (obj.TypeName == typeof(PublicationType).Name)
                {
                    granted.Object = ConvertToObject<PublicationType>(obj);
                }
                else if (obj.TypeName == typeof(Product).Name)
                {
                    granted.Object = ConvertToObject<Product>(obj);
                }
                else if (obj.TypeName == typeof(Category).Name)
                {
                    granted.Object = ConvertToObject<Category>(obj);
                }

                INamedObject no = granted.Object as INamedObject;
                granted.ProductID = productId;
                granted.TargetObjectType = s.TargetObjectType;
                granted.Privileges = GetPrivileges(dsPriv, secuObj, isCombinedPrivileges, no, s.TargetObjectType);

                var nodeModelClone = new NodeModel(no);
                nodeModelClone.GrantedObject = new GrantedObjectModel() { TargetObjectType = s.TargetObjectType, Object = no };
                nodes.Add(nodeModelClone);
                return granted;
            }).ToList();

            Privileges privileges = new Privileges(typeof(AccessPrivileges));
            foreach (PrivilegeModel p in accessPrivileges)
            {
                // PrivilegeKey must be an AccessPrivileges member name, or Enum.Parse throws and
                // nothing is saved.
                privileges.SetPrivilege(Enum.Parse(typeof(AccessPrivileges), p.PrivilegeKey), true);
            }

            // On success the rights are reloaded, so the returned nodes show what was stored and
            // not what was sent. On failure an empty list is returned.
            if (GetPubAccessPanelLogic().SaveAccessPrivileges(secuObj, product, itemPrivilege, accessList, privileges))
            {
                dsPriv = PubAccessPanelService.GetGrantedObjectService().GetGrantedObjectDataSet(secuObj, isCombinedPrivileges, productId, ObjectType.pOBJECTGRANTEDPUBLICATIONS, ObjectType.pOBJECTPUBLISHING);
                foreach (NodeModel n in nodes)
                {
                    var node = n;
                    var nda = ConvertFrom(n.GrantedObject.Object as INamedObject);
                    SetNodeModel(dsPriv, ref node, secuObj, node.GrantedObject.Object as INamedObject, productId, isCombinedPrivileges);
                    // The reply object is the ObjectModel chain from ConvertFrom, in place of the
                    // typed entity SetNodeModel used.
                    node.GrantedObject.Object = nda;
                }
            }
            else
            {
                nodes.Clear();
            }
            return await Task.FromResult(nodes);
        }

        /// <summary>
        /// Walks the entity's parent links up to a category, whose parent is always the synthetic
        /// "All" node. Null in gives null out, and that ends the chain.
        /// </summary>
        private ObjectModel ConvertFrom<T>(T obj) where T : class, INamedObject
        {
            if (obj != null)
            {
                ObjectModel nd = new ObjectModel(obj);
                if (obj.GetType().Name == typeof(Category).Name)
                {
                    nd.ParentObject = new ObjectModel(new Category { ID = 0, Name = "All" });
                }
                else if (obj.GetType().Name == typeof(Product).Name)
                {
                    Product product = obj as Product;
                    nd.ParentObject = ConvertFrom(product.Category);
                }
                else if (obj.GetType().Name == typeof(PublicationType).Name)
                {
                    PublicationType pt = obj as PublicationType;
                    nd.ParentObject = ConvertFrom(pt.Product);
                }
                else if (obj.GetType().Name == typeof(Publication).Name)
                {
                    Publication pub = obj as Publication;
                    nd.ParentObject = ConvertFrom(pub.PublicationType);
                }

                return nd;

            }
            return null;
        }

        /// <summary>
        /// Returns null when TypeName differs from T. A child whose parent model has the wrong type
        /// therefore loses its parent link and gets no exception.
        /// </summary>
        private T ConvertToObject<T>(ObjectModel obj) where T : class, INamedObject
        {
            if (obj.TypeName == typeof(T).Name)
            {
                T nd = Activator.CreateInstance<T>();
                nd.ID = obj.ID;
                nd.Name = obj.Name;
                if (obj.ParentObject != null)
                {
                    // Builds the parent chain recursively, one level per type: publication, then
                    // type, then product, then category.
                    if (obj.TypeName == typeof(Product).Name)
                    {
                        (nd as IProduct).Category = ConvertToObject<Category>(obj.ParentObject) as ICategory;
                    }
                    else if (obj.TypeName == typeof(PublicationType).Name)
                    {
                        (nd as IPublicationType).Product = ConvertToObject<Product>(obj.ParentObject) as IProduct;
                    }
                    else if (obj.TypeName == typeof(Publication).Name)
                    {
                        (nd as IPublication).PublicationType = ConvertToObject<PublicationType>(obj.ParentObject) as IPublicationType;
                    }
                }
                return nd;
            }
            return null;
        }

        /// <summary>
        /// Combined mode lets the service merge the rights itself. Otherwise only rows matching
        /// this object's type and key are used, for example "objecttype=N and objectkey=42".
        /// </summary>
        private Privileges GetPrivileges(DataSet dsPriv, ISecurityObject secuObj, bool isCombinedPrivileges, INamedObject o, ObjectType objectType)
        {
            var tmp = GetGrantedPublicationsService();
            Privileges priv = null;
            if (isCombinedPrivileges)
            {
                priv = tmp.GetGrantedPrivilege(dsPriv, secuObj, o) as Privileges;
            }
            else
            {
                priv = tmp.GetGrantedPrivilege(dsPriv.Tables[0].Select(String.Format("objecttype={0} and objectkey={1}", Convert.ToInt32(objectType), o.ID))) as Privileges;
            }
            return priv;
        }

        private void SetNodeModel(DataSet dsPriv, ref NodeModel node, ISecurityObject secuObj, INamedObject o, long productId, bool isCombinedPrivileges)
        {
            // Publications are checked as pOBJECTPUBLISHING. Every container level, the root
            // category included, is checked as pOBJECTGRANTEDPUBLICATIONS.
            ObjectType objectType = ObjectType.pOBJECTPUBLISHING;
            if (o is Category || o is Product || o is PublicationType)
            {
                objectType = ObjectType.pOBJECTGRANTEDPUBLICATIONS;
            }

            Privileges priv = GetPrivileges(dsPriv, secuObj, isCombinedPrivileges, o, objectType);
            ItemPrivilege privilege = PubAccessPanelService.Privilege2ItemPrivilege(priv, isCombinedPrivileges);
            node.Privilege = privilege;
            GrantedObjectModel grantedObjectModel = new GrantedObjectModel();
            grantedObjectModel.ProductID = productId;
            grantedObjectModel.Object = new ObjectModel(o);
            grantedObjectModel.TargetObjectType = objectType;
            // Without a grant the node gets no AccessPrivileges list. It keeps the model's
            // default.
            if (priv != null)
            {
                string[] arrPriv = Enum.GetNames(typeof(AccessPrivileges));
                // Lists only the AccessPrivileges flags that are set, by name, so
                // UpdateAccessPrivileges can parse them back.
                grantedObjectModel.AccessPrivileges = arrPriv.Where(w => priv.GetPrivilege(Enum.Parse(typeof(AccessPrivileges), w)) == true).Select(s => new PrivilegeModel()
                {
                    PrivilegeType = typeof(AccessPrivileges).Name,
                    PrivilegeKey = s
                }).ToList();
            }
            node.GrantedObject = grantedObjectModel;
        }

        /// <summary>
        /// Returns the child of parentNode with this key, creating it on first sight. Creating it
        /// also sets its rights and its parent link, both as entity and as ObjectModel.
        /// </summary>
        private NodeModel FindTreeNode(DataSet dsPriv, NodeModel parentNode, ISecurityObject secuObj, bool isCombinedPrivileges, object key, object name, long productId, Type type)
        {
            if (parentNode == null)
            {
                return null;
            }
            if (key == null || key == DBNull.Value)
            {
                return null;
            }
            // Children are matched by ID only within one parent, so the same key under two parents
            // makes two nodes.
            NodeModel n = parentNode.Nodes.FirstOrDefault(f => f.ID == Convert.ToInt64(key));
            if (n == null)
            {
                INamedObject child = CreateObject(type) as INamedObject;
                child.ID = Convert.ToInt64(key);
                child.Name = Convert.ToString(name);
                if (type.Name == typeof(Product).Name)
                {
                    (child as IProduct).Category = ConvertToObject<Category>(parentNode.GrantedObject.Object as ObjectModel) as ICategory;
                }
                else if (type.Name == typeof(PublicationType).Name)
                {
                    (child as IPublicationType).Product = ConvertToObject<Product>(parentNode.GrantedObject.Object as ObjectModel) as IProduct;
                }
                else if (type.Name == typeof(Publication).Name)
                {
                    (child as IPublication).PublicationType = ConvertToObject<PublicationType>(parentNode.GrantedObject.Object as ObjectModel) as IPublicationType;
                }
                n = new NodeModel(child);
                SetNodeModel(dsPriv, ref n, secuObj, child, productId, isCombinedPrivileges);
                (n.GrantedObject.Object as ObjectModel).ParentObject = parentNode.GrantedObject.Object as ObjectModel;
                parentNode.Nodes.Add(n);
            }
            return n;
        }
    }
}
