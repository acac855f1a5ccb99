/*
 * Runs the import worker end to end on a child of the web application's Unity container. The
 * constructor points the file-system DMS at a temporary root through the app settings, registers
 * the DMS and import services, adds a chain of three explorer rows and saves a publication that
 * has a root node only in memory. The test writes an ixp3 file into the "imp" folder of the
 * "Publications" volume, resolves it as a DmsFile, and builds an ImportEngine and then an
 * ImportWorker from it through resolved delegates. It then runs the worker, checks the order of
 * its statuses and reloads the stored rows. Dispose removes the publication, the explorer rows and
 * the directory.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Testing;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Framework.Logic.Objects;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Pub.Main.Logic.ImportEngine;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Implementation.FileSystem;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Package;
using VELTATIA.TRS.Cache;
using Backend.Tests.Dms;
using Xunit;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// The import job over the program's container: an IXP3 publication file in the file-system
    /// DMS is read into a saved publication by the import worker (the NeeS import's worker), which
    /// stores its volume and its node tree in the database.
    /// </summary>
    public class ImportRunTests : IClassFixture<WebApplicationFactory<Program>>, IDisposable
    {
        /// <summary>
        /// A fresh GUID gives every test instance its own root, and Dispose deletes all of it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "pub-import-" + Guid.NewGuid());
        private readonly IUnityContainer _container;
        private readonly IDBExplorerRepository _explorer;
        /// <summary>
        /// Keys of the three explorer rows, each the parent of the next, so index 2 is the deepest
        /// and becomes the publication type key.
        /// </summary>
        private readonly long[] _nodes = new long[3];
        private readonly string[] _names = new string[3];
        private readonly Publication _publication;
        // The DMS caches its volume lists by user, so this test's volumes stay its own.
        private readonly string _dmsUser = "importer-" + Guid.NewGuid().ToString("N");

        public ImportRunTests(WebApplicationFactory<Program> factory)
        {
            // The "Publications" folder is listed as the volume looked up in the test, and "imp"
            // is the folder the ixp3 file is written to.
            Directory.CreateDirectory(Path.Combine(_root, "Publications", "imp"));
            Directory.CreateDirectory(Path.Combine(_root, "session"));
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Each setting is removed before it is added, so a value left in the config file by an
            // earlier run is replaced rather than kept.
            config.AppSettings.Settings.Remove("File System Endpoints");
            config.AppSettings.Settings.Add("File System Endpoints", "File System");
            config.AppSettings.Settings.Remove(FileSystemDmsRepository.RootSetting);
            config.AppSettings.Settings.Add(FileSystemDmsRepository.RootSetting, _root);
            config.Save();
            // Without the refresh, ConfigurationManager would keep serving the cached appSettings
            // section and miss the values just saved.
            ConfigurationManager.RefreshSection("appSettings");

            // The program's container, with the mappings the import's classes are built through.
            _container = ((IUnityContainer)factory.Services.GetService(typeof(IUnityContainer))).CreateChildContainer();
            // The DMS drivers composed over the settings above, as the DMS tests compose them.
            _container.RegisterInstance<ILicenseService>(System.Reflection.DispatchProxy.Create<ILicenseService, DmsFileSystemTests.RefusingLicence>());
            _container.RegisterType<ICacheFactory, CacheFactory>();
            // The DMS drivers are composed from Backend.dll in the base directory into a further
            // child container, and the meta repository is resolved from there.
            var dms = _container.CreateChildContainer().RegisterDmsRepositories(new ComposeDriverCollection().Compose(new[] { AppContext.BaseDirectory }, "Backend.dll"));
            // No user is logged on for the job here: the DMS is reached with a plain credential.
            _container.RegisterFactory<IDmsMetaRepository>(c =>
            {
                var meta = dms.Resolve<IDmsMetaRepository>();
                meta.LoggedOnUser = new DmsCredential { UserName = _dmsUser };
                return meta;
            });
            // Session data is kept under the temporary root, so Dispose removes it with everything
            // else.
            _container.RegisterInstance<ILoginService>(new BaseLoginService { SessionFolder = Path.Combine(_root, "session") });
            _container.RegisterType<IServiceHelper, VELTATIA.TRS.Common.Core.Utility.ServiceHelper>();
            _container.RegisterType<IImportEngineLogic, ImportEngineLogic>();
            _container.RegisterType<IIxp3Common, Ixp3Common>();
            _container.RegisterType<ICompletedPanelLogic, CompletedPanelLogic>();
            _container.RegisterType<ITableNode, VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes.TableNode>();
            _container.RegisterType<ILibrary, VELTATIA.TRS.Common.PDF.Library.Library>();

            _explorer = _container.Resolve<IDBExplorerRepository>();
            long parent = 0;
            int[] types = { 2, 1, 3 };
            for (int i = 0; i < 3; i++)
            {
                _names[i] = "pub-imp-" + Guid.NewGuid().ToString("N");
                // The first row has parent 0, and each key returned by AddNew becomes the parent
                // of the next row.
                parent = _nodes[i] = _explorer.AddNew(new IpubExplorer { Name = _names[i], Type = types[i], ParentObjectKey = parent, Isdeleted = 0 }).Value;
            }

            // The publication the import dialog saved before the worker starts (root node in memory).
            _publication = _container.Resolve<Publication>();
            _publication.Name = "pub-imp-" + Guid.NewGuid().ToString("N");
            _publication.DataModel.PublicationTypeKey = _nodes[2];
            // InsertDb gives the publication the ID that the test later reloads it by, and Dispose
            // deletes it through the same object.
            _publication.InsertDb();
            var root = _container.Resolve<IOutlineNode>();
            root.ID = -1;
            root.Publication = _publication;
            _publication.RootNode = root;
        }

        public void Dispose()
        {
            _publication.DeleteDb();
            // The keys are reversed so that children are deleted before their parents.
            foreach (long key in _nodes.Reverse())
                _explorer.Delete(key);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void AnIxp3FileIsReadIntoTheSavedPublicationWithItsVolumeAndNodeTree()
        {
            // This name goes into the file, and it is expected to come back as the publication's
            // stored name, replacing the name set in the constructor.
            var fileName = "pub-imp-" + Guid.NewGuid().ToString("N");
            // The Category, Product and PubType values are the three explorer names from the
            // constructor, and "Quality" is nested under "Module 1".
            File.WriteAllText(Path.Combine(_root, "Publications", "imp", "pub.ixp3"),
                "<velvovo-publication name='" + fileName + "'>" +
                "<Category value='" + _names[0] + "'/><Product value='" + _names[1] + "'/><PubType value='" + _names[2] + "'/>" +
                "<RootNode>" +
                "<Node type='Outline' name='Module 1' node-number='1' id='11'><Node type='Outline' name='Quality' node-number='1.1' id='12'/></Node>" +
                "<Node type='Outline' name='Module 2' node-number='2' id='13'/>" +
                "</RootNode></velvovo-publication>");
            DmsFile file;
            using (var meta = _container.Resolve<IDmsMetaRepository>())
            {
                // Single throws unless exactly one "Publications" volume is listed for this test's
                // user.
                var volume = meta.Volumes("File System").Single(v => v.Name == "Publications");
                file = meta.FolderGetDmsFileFromPath(meta.VolumeGetDmsFolder(volume, "imp"), "pub.ixp3", "ixp3");
            }

            var engine = _container.Resolve<Func<DmsFile, ImportEngine>>()(file);
            Assert.True(engine.IsValidImport());
            var customObject = _container.Resolve<CustomObject>();
            customObject.Publication = _publication;
            // Tag carries the engine to the worker built from this object.
            customObject.Tag = engine;
            var worker = _container.Resolve<Func<ICustomObject, ImportWorker>>()(customObject);

            var statuses = new System.Collections.Generic.List<WorkerProcessStatus>();
            worker.WorkerStatusChanged += (status, data) => statuses.Add(status);

            // DoWork runs to the end before returning, so every status has been recorded by the
            // time the assertion runs.
            worker.DoWork();

            Assert.Equal(new[] { WorkerProcessStatus.Preworking, WorkerProcessStatus.Working, WorkerProcessStatus.Completed, WorkerProcessStatus.Cleanup }, statuses);
            var ds = _container.Resolve<IDBPublicationRepository>().LoadPublication(_publication.ID);
            Assert.Equal(fileName, ds.Tables["ipub_publication"].Rows[0]["PublicationName"]);
            Assert.Equal("Volume-1", Assert.Single(ds.Tables["ipub_volume"].Rows.Cast<System.Data.DataRow>())["VolumeName"]);
            // ToDictionary throws on a repeated title, and the three titles in the file are
            // distinct.
            var nodes = ds.Tables["ipub_node"].Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r["NodeTitle"]);
            Assert.Equal("1.1", nodes["Quality"]["NodeNumber"]);
            Assert.Equal(nodes["Module 1"]["NodeKey"], nodes["Quality"]["ParentNodeKey"]);
            // Sort orders are compared as doubles, so only their order matters and not their exact
            // values.
            Assert.True(Convert.ToDouble(nodes["Module 1"]["SortOrder"]) < Convert.ToDouble(nodes["Module 2"]["SortOrder"]));
        }
    }
}
