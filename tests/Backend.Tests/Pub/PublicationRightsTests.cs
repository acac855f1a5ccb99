/*
 * Runs against the database DbTestSettings sets up. The constructor makes a new user, a chain of
 * three explorer rows (category, product, publication type) and a publication under the last of
 * them. Dispose removes the user's ACL entries of both object types on each created key, then the
 * publication and then the explorer rows. Tests write entries with Grant and read them back
 * through GrantedPublications, the Publication lookup queries and the admin access panel. Rows get
 * GUID-suffixed names so runs do not collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.ISM.Admin.Interface.Enums;
using VELTATIA.TRS.ISM.Admin.Logic.Panels;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Backend.Tests.Db;
using Xunit;
using ObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// Publications on the real PostgreSQL: a publication row through the Publication class, and the
    /// rights a user holds on it from the access entries on the publication and on the explorer
    /// nodes above it (the granted list of the eCTD plugin's publication picker and the admin's
    /// access tree).
    /// </summary>
    public class PublicationRightsTests : IDisposable
    {
        private readonly IUnityContainer _container;
        private readonly IDBExplorerRepository _explorer;
        private readonly IDBAclEntryRepository _entries;
        private readonly TrsUser _user;
        private readonly long _productKey;
        /// <summary>
        /// Holds the explorer keys in order: category, product, publication type; index 2 is the
        /// publication's type.
        /// </summary>
        private readonly long[] _nodes = new long[3];
        private readonly Publication _publication;

        public PublicationRightsTests()
        {
            _container = DbTestSettings.ServiceContainer();
            _container.RegisterType<IPublication, Publication>();
            _container.RegisterType<IGrantedPublications, GrantedPublications>();
            _container.RegisterType<IGrantedObject, GrantedObject>();
            _container.RegisterType<ICategory, Category>();
            _container.RegisterType<IProduct, Product>();
            _container.RegisterType<IPublicationType, PublicationType>();
            _container.RegisterType<IProducts, Products>();
            _container.RegisterType<IPubOptions, PubOptions>();
            _container.RegisterType<IModuleRange, ModuleRange>();
            _explorer = _container.Resolve<IDBExplorerRepository>();
            _entries = _container.Resolve<IDBAclEntryRepository>();
            // Key of the product looked up by name; every entry Grant writes carries it.
            _productKey = _container.Resolve<IProducts>().GetProductByName("Publisher").ID;

            _user = _container.Resolve<TrsUser>();
            // DbTestSettings.NewUser returns the new user's key as text.
            _user.ID = long.Parse(DbTestSettings.NewUser());

            // Category (type 2) > product (1) > publication type (3) > publication.
            long parent = 0;
            int[] types = { 2, 1, 3 };
            // Each new row's key becomes the parent of the next, so the loop yields a chain rather
            // than three siblings; the first row has parent 0.
            for (int i = 0; i < 3; i++)
                parent = _nodes[i] = _explorer.AddNew(new IpubExplorer { Name = "pub-test-" + Guid.NewGuid().ToString("N"), Type = types[i], ParentObjectKey = parent, Isdeleted = 0 }).Value;

            _publication = _container.Resolve<Publication>();
            _publication.Name = "pub-test-" + Guid.NewGuid().ToString("N");
            // The publication is tied to its type by key only; InsertDb writes it together with
            // its options, whose Region is later read back as EU.
            _publication.DataModel.PublicationTypeKey = _nodes[2];
            _publication.PubOptions.Region = "EU";
            _publication.InsertDb();
        }

        public void Dispose()
        {
            // Entries are removed before the rows they point at, for both object types Grant is
            // used with, whether or not a test created them; the publication goes before its
            // explorer parents.
            foreach (long key in new[] { _publication.ID }.Concat(_nodes))
            {
                foreach (ObjectType type in new[] { ObjectType.pOBJECTPUBLISHING, ObjectType.pOBJECTGRANTEDPUBLICATIONS })
                    _entries.DeleteDbObject(new VelvovoAclentry { ObjectType = (int)type, ObjectKey = key, UserKey = _user.ID });
            }
            _publication.DeleteDb();
            foreach (long key in _nodes)
                _explorer.Delete(key);
        }

        /// <summary>
        /// Writes one ACL entry for the fixture's user under the looked-up product; privileges are
        /// stored as their long value, so flags combined with | are kept together.
        /// </summary>
        private void Grant(ObjectType type, long key, AccessPrivileges privileges)
        {
            _entries.AddNew(new VelvovoAclentry { ProductKey = (int)_productKey, ObjectType = (int)type, ObjectKey = key, UserKey = _user.ID, Privilege = (long)privileges });
        }

        /// <summary>
        /// Lists the publications granted to the user and picks the fixture's one, or null when it
        /// is not among them; both flags go straight to GetGrantedPublications.
        /// </summary>
        private IGrantedPublications GrantedFor(bool combined, bool coreColumnOnly = true)
        {
            return _container.Resolve<IGrantedPublications>().GetGrantedPublications(_user, combined, coreColumnOnly)
                .Cast<IGrantedPublications>().FirstOrDefault(g => g.Publication.ID == _publication.ID);
        }

        private const AccessPrivileges Read = AccessPrivileges.ACCESSPRIVILEGE_READ_ACCESS;
        private const AccessPrivileges Modify = AccessPrivileges.ACCESSPRIVILEGE_MODIFY_ACCESS;

        [Fact]
        public void APublicationRow_IsStoredRenamedListedAndDeleted_WithItsOptions()
        {
            Publication read = _container.Resolve<Publication>();
            // A freshly resolved Publication serves only to run the queries; the fixture's
            // publication is not a template, so GetTemplates must not list it.
            Assert.DoesNotContain(read.GetTemplates(false, true).Cast<IPublication>(), p => p.ID == _publication.ID);
            Assert.False(read.IsPublicationTemplate(_publication.ID));
            Assert.Equal("EU", read.GetPublicationOptions(_publication.ID).Region);
            // PublicationExists is given the name together with a publication type that carries
            // nothing but the fixture type's key.
            Assert.True(read.PublicationExists(_publication.Name, _container.Resolve<IPublicationType>().With(_nodes[2])));

            Assert.True(read.UpdatePublicationName(_publication.ID, _publication.Name + "-renamed"));
            var listed = read.GetPublications(false, out var ctgs, out var products, out var pubTypes, false, true).Cast<IPublication>().Single(p => p.ID == _publication.ID);
            Assert.Equal(_publication.Name + "-renamed", listed.Name);
            Assert.Equal(_nodes[0], listed.PublicationType.Product.Category.ID);

            // The second delete returns false, so deleting a publication that is already gone
            // reports failure.
            Assert.True(read.DeletePubication(_publication.ID));
            Assert.False(read.DeletePubication(_publication.ID));
            Assert.DoesNotContain(read.GetPublications(false, out ctgs, out products, out pubTypes, true, true).Cast<IPublication>(), p => p.ID == _publication.ID);
        }

        [Fact]
        public void ThePublicationTree_ListsUnderEachCategoryAndProductOnlyItsOwn()
        {
            // A second category > product > publication type beside the test's own.
            long parent = 0;
            long[] other = new long[3];
            for (int i = 0; i < 3; i++)
                parent = other[i] = _explorer.AddNew(new IpubExplorer { Name = "pub-test-" + Guid.NewGuid().ToString("N"), Type = new[] { 2, 1, 3 }[i], ParentObjectKey = parent, Isdeleted = 0 }).Value;

            // The extra chain is deleted right after the listing and before the asserts, so a
            // failing assert cannot leave it behind.
            _container.Resolve<Publication>().GetPublications(false, out var ctgs, out var products, out var pubTypes, true, true);
            foreach (long key in other)
                _explorer.Delete(key);
            // The fixture's category must list just its own product, and that product just its own
            // type, although a second chain exists at the same levels.
            Assert.Equal(new[] { _nodes[1] }, ctgs.Cast<ICategory>().Single(c => c.ID == _nodes[0]).Products.Cast<IProduct>().Select(p => p.ID));
            Assert.Equal(new[] { _nodes[2] }, products.Cast<IProduct>().Single(p => p.ID == _nodes[1]).PublicationTypes.Cast<IPublicationType>().Select(t => t.ID));
        }

        [Fact]
        public void LoadingAPublication_ReadsEveryTableThePublicationFactoryBuildsFrom()
        {
            // LoadPublication returns a DataSet; each named table must exist in it whether or not
            // it has rows, and ipub_explorer must include the publication type's row.
            var ds = _container.Resolve<IDBPublicationRepository>().LoadPublication(_publication.ID);
            Assert.Equal(_publication.Name, ds.Tables["ipub_publication"].Rows[0]["PublicationName"]);
            foreach (string table in new[] { "ipub_explorer", "ipub_volume", "ipub_node", "ipub_document", "ipub_toc", "ipub_toccontent", "ipub_tab", "ipub_coverpage",
                "ipub_defaultnodecoverpage", "ipub_nodecoverpage", "ipub_template", "ipub_metadataentries", "ipub_metadata", "velvovo_dmsdocument", "velvovo_dmsversion", "velvovo_dmsrendition" })
                Assert.NotNull(ds.Tables[table]);
            Assert.Contains(ds.Tables["ipub_explorer"].Rows.Cast<System.Data.DataRow>(), r => Convert.ToInt64(r["PubExplorerKey"]) == _nodes[2]);
        }

        [Fact]
        public void WithoutAnEntry_APublicationIsNotGranted()
        {
            // With no entry anywhere, both the list and the single-publication lookup give null
            // rather than an empty privilege object.
            Assert.Null(GrantedFor(true));
            Assert.Null(_container.Resolve<IGrantedPublications>().GetGrantedPublication(_user, true, _publication.ID));
        }

        [Fact]
        public void AnEntryOnTheCategory_GrantsThePublicationsBelowIt_WithItsRights()
        {
            // The entry sits on the category, two levels above the publication type.
            Grant(ObjectType.pOBJECTGRANTEDPUBLICATIONS, _nodes[0], Read | Modify);

            // The publication returned here carries its options, so Region reads EU, and its type
            // key.
            IGrantedPublications granted = GrantedFor(false, false);
            Assert.NotNull(granted);
            Assert.Equal("EU", granted.Publication.PubOptions.Region);
            Assert.True(granted.Privileges.GetPrivilege(Modify));
            Assert.Equal(_nodes[2], granted.Publication.PublicationType.ID);
            Assert.True(_container.Resolve<IGrantedPublications>().GetGrantedPrivilege(_user, granted.Publication, true).GetPrivilege(Read));
        }

        [Fact]
        public void TheMostSpecificEntryWins_ARefusalOnThePublicationOverridesTheCategory()
        {
            Grant(ObjectType.pOBJECTGRANTEDPUBLICATIONS, _nodes[0], Read | Modify);
            Grant(ObjectType.pOBJECTPUBLISHING, _publication.ID, AccessPrivileges.Disabled);

            // GetGrantedPrivilege is given a publication from PublicationOf, which carries the
            // keys of all three levels, and it still returns null.
            Assert.Null(GrantedFor(true));
            Assert.Null(_container.Resolve<IGrantedPublications>().GetGrantedPrivilege(_user, PublicationOf(), true));
        }

        [Fact]
        public void ThePrivilegeTables_HoldEachLevelsOwnRights()
        {
            // Read on the product, Read and Modify on the publication, nothing on the category.
            Grant(ObjectType.pOBJECTGRANTEDPUBLICATIONS, _nodes[1], Read);
            Grant(ObjectType.pOBJECTPUBLISHING, _publication.ID, Read | Modify);
            // A publication type without publications: its key is no publication's.
            long emptyType = _explorer.AddNew(new IpubExplorer { Name = "pub-test-" + Guid.NewGuid().ToString("N"), Type = 3, ParentObjectKey = _nodes[1], Isdeleted = 0 }).Value;

            _container.Resolve<IGrantedPublications>().GetCombinePrivilegeTable(_user, out var categories, out var products, out var types, out var publications);
            _explorer.Delete(emptyType);
            // The category, which has no entry, gives null; the product has Read without Modify;
            // both types under the product show Read, including the empty one that has no entry of
            // its own; Modify appears on the publication, and the empty type's key is never listed
            // among publications.
            Assert.Null(categories[_nodes[0]]);
            Assert.False(products[_nodes[1]].GetPrivilege(Modify));
            Assert.True(types[_nodes[2]].GetPrivilege(Read) && types[emptyType].GetPrivilege(Read));
            Assert.True(publications[_publication.ID].GetPrivilege(Modify));
            Assert.DoesNotContain(emptyType, publications.Keys);
        }

        [Fact]
        public void TheAdminPanel_StoresALevelOfAccess_AndNotSetRemovesTheEntry()
        {
            // The panel saves a level given as ItemPrivilege; reading the rights back and
            // converting them with Privilege2ItemPrivilege gives Create again, which shows the
            // level round-trips.
            var panel = _container.Resolve<PubAccessPanelLogic>();
            IGrantedObject granted = _container.Resolve<IGrantedObject>();
            granted.Object = _publication;
            granted.TargetObjectType = ObjectType.pOBJECTPUBLISHING;
            IProducts product = _container.Resolve<IProducts>().GetProductById(_productKey);

            Assert.True(panel.SaveAccessPrivileges(_user, product, ItemPrivilege.Create, new List<IGrantedObject> { granted }, null));
            IPrivileges rights = _container.Resolve<IGrantedPublications>().GetGrantedPrivilege(_user, _publication, true);
            Assert.Equal(ItemPrivilege.Create, panel.Privilege2ItemPrivilege(rights, false));
            Assert.NotNull(GrantedFor(false));

            // The same granted object is saved again, now with NotSet.
            Assert.True(panel.SaveAccessPrivileges(_user, product, ItemPrivilege.NotSet, new List<IGrantedObject> { granted }, null));
            Assert.Null(GrantedFor(false));
        }

        /// <summary>
        /// Builds a publication whose type, product and category carry just the fixture's keys, so
        /// the privilege lookup has a key for every level above it.
        /// </summary>
        private IPublication PublicationOf()
        {
            IPublicationType type = _container.Resolve<IPublicationType>().With(_nodes[2]);
            type.Product = _container.Resolve<IProduct>();
            type.Product.ID = _nodes[1];
            type.Product.Category = _container.Resolve<ICategory>();
            type.Product.Category.ID = _nodes[0];
            IPublication publication = _container.Resolve<IPublication>();
            publication.ID = _publication.ID;
            publication.PublicationType = type;
            return publication;
        }
    }

    /// <summary>
    /// Sets the key and returns the same instance, so a resolved publication type can be given its
    /// key inside an argument list.
    /// </summary>
    internal static class PublicationTypeTestExtensions
    {
        public static IPublicationType With(this IPublicationType type, long id)
        {
            type.ID = id;
            return type;
        }
    }
}
