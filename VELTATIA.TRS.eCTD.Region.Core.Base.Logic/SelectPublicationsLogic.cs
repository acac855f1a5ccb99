/*
 * Builds a flat list of publication grid rows for the logged-in user. It first assembles a
 * category → product → publication type tree from lookup collections that are returned alongside
 * the publications, then places each permitted publication under its matching nodes. System
 * administrators see every publication returned, while other users see only their granted ones.
 * Nodes are matched by string keys that SetPropertyForNode forms from a type prefix plus the
 * entity ID. Rows whose chain cannot be resolved are dropped, and the result is ordered by
 * category name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Handle Load Publication
    /// </summary>
    public class SelectPublicationsLogic
    {
        /// <summary>
        /// Key prefixes keep levels apart, so category ID 5 becomes "ctg5" and product ID 5 becomes
        /// "prd5", and the two never match each other.
        /// </summary>
        private const string Ctg = "ctg";
        private const string Prd = "prd";
        private const string Pt = "pt";
        private const string Pub = "pub";
        /// <summary>
        /// Unity fills these factory properties, and each one is invoked where an instance is
        /// needed.
        /// </summary>
        [Dependency] public Func<IPublication> PublicationInstance { get; set; }
        [Dependency] public Func<IGrantedPublications> GrantedPublicationsInstance { get; set; }
        [Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }
        private readonly Hashtable _imageTable = new Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        [InjectionConstructor]
        public SelectPublicationsLogic()
        {
        }

        public virtual List<PublicationGridView> RefreshGridView()
        {
            var _serviceHelper = GetServiceHelper();
            var user = _serviceHelper.LoginService.User;
            // With no logged-in user, an empty list is returned before any data is fetched.
            if (user == null) {
                return new List<PublicationGridView>();
            }

            var lstDnode = new List<PublicationNode>();
            var lstGridView = new List<PublicationGridView>();

            // Besides the publications, this call returns the categories, products and publication
            // types through its out parameters, and these are used to build the tree.
            var _cols = PublicationInstance().GetPublications(false, out var cols, out var cols1, out var cols2, false, false) as PublicationCollection;
            var u = _serviceHelper.LoginService.User;
            var cmp = u.GetCombinedPrivileges("DEFAULT", "", 1);
            // A null privilege set counts as not being a system administrator.
            var isSysAdmin = cmp != null && cmp.GetPrivilege(AdminPrivileges.SystemAdmin);
            var pubs = new PublicationCollection();
            var gpubs = new GrantedPublicationsCollection();
            if (isSysAdmin)
            {
                pubs = _cols;
            }
            else
            {
                // For non-admins, pubs stays empty, and the granted publications decide what is
                // shown.
                gpubs = GrantedPublicationsInstance().GetGrantedPublications(_serviceHelper.LoginService.User, true, false) as GrantedPublicationsCollection;
            }
            PublicationNode dnode = null;
            var categories = cols as CategoryCollection;
            // Sorting before the loop fixes the order of the top-level nodes, and the sort is
            // skipped if the cast fails.
            categories?.Sort();

            foreach (Category ctg in cols)
            {
                dnode = this.SetPropertyForNode(ctg, Ctg);
                lstDnode.Add(dnode);
            }

            var products = cols1 as ProductCollection;
            products?.Sort();

            foreach (Product prod in cols1)
            {
                if (prod.Category == null)
                {//no Category, skip this case
                    continue;
                }

                // A product attaches only to a category that was already added: a product whose
                // Category.ID is 3 looks for the key "ctg3".
                var indexCateg = lstDnode.FindIndex(item => item.Key == Ctg + Convert.ToString(prod.Category.ID));
                if (indexCateg < 0)
                {
                    continue; //cannot find Category
                }
                dnode = this.SetPropertyForNode(prod, Prd);
                lstDnode[indexCateg].Children.Add(dnode);
            }

            var pubTypes = cols2 as PublicationTypeCollection;
            pubTypes?.Sort();

            foreach (PublicationType pubType in cols2)
            {
                if (pubType.Product == null)
                {
                    continue; //no product, skip this case
                }
                // Get index node of parent and product's index
                var indexCateg = lstDnode.FindIndex(item => item.Key == Ctg + Convert.ToString(pubType.Product.Category?.ID));
                if (indexCateg < 0)
                {
                    continue; //cannot find Category
                }
                // The product is searched only among that category's children, so it matches only
                // under its own category.
                var indexProd = lstDnode[indexCateg].Children.FindIndex(item => item.Key == Prd + Convert.ToString(pubType.Product.ID));

                if (indexProd < 0)
                {
                    continue; //cannot find Product
                }
                dnode = this.SetPropertyForNode(pubType, Pt);
                lstDnode[indexCateg].Children[indexProd].Children.Add(dnode);
            }

            //get list permission publication
            var lstChecker = new Hashtable();
            // Publication IDs must be unique here, since Hashtable.Add throws on a duplicate key.
            if (isSysAdmin)
            {
                foreach (Publication item in pubs)
                {
                    lstChecker.Add(item.ID, item);
                }
            }
            else
            {
                foreach (GrantedPublications item in gpubs)
                {
                    lstChecker.Add(item.Publication.ID, item.Publication);
                }
            }
            //SelectPubs sort
            _cols.Sort();

            // Walking _cols in sorted order and filtering by lstChecker means a granted
            // publication that is absent from _cols produces no row.
            foreach (Publication publication in _cols)
            {
                if (lstChecker.Contains(publication.ID))
                {
                    if (publication.PublicationType == null)
                    {
                        continue;
                    }

                    // A null product or category in the chain makes the lookup fail, and the
                    // publication is skipped.
                    var indexCateg = lstDnode.FindIndex(item => item.Key == Ctg + Convert.ToString(publication.PublicationType.Product?.Category?.ID));
                    if (indexCateg < 0)
                    {
                        continue; //cannot find Category
                    }

                    var indexProd = lstDnode[indexCateg].Children.FindIndex(item => item.Key == Prd + Convert.ToString(publication.PublicationType.Product?.ID));
                    if (indexProd < 0)
                    {
                        continue; //cannot find Product
                    }

                    var indexPT = lstDnode[indexCateg].Children[indexProd].Children.FindIndex(item => item.Key == Pt + Convert.ToString(publication.PublicationType.ID));
                    if (indexPT < 0)
                    {
                        continue; //cannot find Publication Type
                    }

                    // The node is built only for its Name, and its key is not used afterwards.
                    dnode = this.SetPropertyForNode(publication, Pub);

                    lstGridView.Add(new PublicationGridView
                    {
                        Category = lstDnode[indexCateg].Name,
                        Product = lstDnode[indexCateg].Children[indexProd].Name,
                        PublicationType = lstDnode[indexCateg].Children[indexProd].Children[indexPT].Name,
                        PublicationName = dnode.Name,
                        PublicationID = publication.ID
                    });
                }

            }

            // OrderBy is a stable sort, so rows within one category keep the order that _cols.Sort
            // gave them.
            lstGridView = lstGridView.OrderBy(x => x.Category).ToList();

            return lstGridView;
        }

        /// <summary>
        /// Member access on dyn is bound at run time, so the argument must expose ID and Name.
        /// Children starts empty so that callers can Add to it directly.
        /// </summary>
        public PublicationNode SetPropertyForNode(dynamic dyn, string typeNode)
        {
            PublicationNode dnode = new PublicationNode();

            dnode.Key = typeNode + Convert.ToString(dyn.ID);
            dnode.Name = Convert.ToString(dyn.Name);
            dnode.Children = new List<PublicationNode>();
            return dnode;
        }
    }
}
