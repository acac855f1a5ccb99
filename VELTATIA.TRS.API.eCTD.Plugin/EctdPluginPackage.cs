/*
 * Registers the eCTD plugin's services, factory delegates and commands in a Unity container when
 * the host calls FluentConfigurationOfUnity. It runs three steps: type registrations first, some
 * of them named and tied to one constructor, then Func delegates that resolve those named
 * registrations with the caller's arguments, then every ICommand type found in this assembly. The
 * container passed in is the shared state: the delegates capture it and resolve from it on each
 * call, and some common services go to its parent container when it has one.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Automation;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.NoticationMessage;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.NoticationMessage;
using VELTATIA.TRS.Common.Core.Logic.ValidationEngine;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic.Automation;
using System;
using System.Composition;
using System.Composition.Convention;
using System.Composition.Hosting;
using log4net;
using System.Reflection;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using VELTATIA.TRS.API.Package;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Package that adds its Unity registrations through FluentConfigurationOfUnity and leaves
    /// Initialize to the PluginPackage base class.
    /// </summary>
    public class EctdPluginPackage : PluginPackage, IPluginPackage
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection, so the static
        /// initializer does not have to name the class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Overriden Members
        /// <summary>
        /// Name of plugin package
        /// </summary>
        public override string PackageName => "Ectd Plugin";

        /// <summary>
        /// Fluent configuration of unity
        /// </summary>
        /// <param name="container"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public override bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath) {
            // RegisterObjects adds the named registrations, such as ContructorApplicationLoader,
            // that the delegates from RegisterInstances resolve only when they are called, so both
            // steps must finish before any of those delegates is used.
            RegisterObjects(container);
            RegisterInstances(container);
            RegisterCommands(container);

            // The result is true whenever the three registration steps finish without throwing.
            return true;
        }

        /// <summary>
        /// Initializes the plugin package
        /// </summary>
        /// <param name="container"></param>
        /// <param name="configuration"></param>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        public override bool Initialize(IUnityContainer container, IConfiguration configuration, string rootPath) {
            // Adds nothing to the base initialization; only the Unity registrations above are
            // specific to this package.
            return base.Initialize(container, configuration, rootPath);
        }

        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        /// <param name="container"></param>
        private void RegisterObjects(IUnityContainer container) {
            // Some types, such as ApplicationLoaderByNodeGroup, FolderObjectLoader and
            // StatusUtility, get both an unnamed registration and a named one whose
            // InjectionConstructor selects the constructor with exactly the listed parameter
            // types. The named one is resolved only by the delegates in RegisterInstances. An
            // empty InjectionConstructor forces the parameterless constructor for EctdApplication,
            // MyReview and RegionalObject. Both licence factories look up the licence service
            // registered under the eCTDXPress name each time they are resolved, so that service
            // must be registered before any ILicense is requested.
            container.RegisterType<IVocabularyXml, VocabularyXml>()
                     .RegisterType<IProfile, Profile>()
                     .RegisterType<IAutoXPJobOptions, AutoXPJobOptions>()
                     .RegisterType<ApplicationLoader>("ContructorApplicationLoader", new InjectionConstructor(typeof(IApplicationLoader), typeof(IEctdApplication)))
                     .RegisterType<AuditTrail>()
                     .RegisterType<ELNERENFolderMapping>()
                     .RegisterType<CustomFilter>()
                     .RegisterType<ISkippedRule, VELTATIA.TRS.Common.Core.Logic.ValidationEngine.SkippedRule>()
                     .RegisterType<ApplicationLoaderByNodeGroup>()
                     .RegisterType<ApplicationLoaderByNodeGroup>("ContructorApplicationLoaderByNodeGroup2Params", new InjectionConstructor(typeof(object), typeof(OpenFlag)))
                     .RegisterType<StatusUtility>("ContructorStatusUtility", new InjectionConstructor(typeof(FolderStatus), typeof(LeafStatus)))
                     .RegisterType<FolderObjectLoader>()
                     .RegisterType<FolderObjectLoader>("CreateFolderObjectLoader1Param", new InjectionConstructor(typeof(EctdTreeNode)))
                     .RegisterType<FolderLoader>()
                     .RegisterType<CommentManagement>()
                     .RegisterType<CommentBusiness>()
                     .RegisterType<EctdFrameworkCommon>()
                     .RegisterType<EctdDragDrop>()
                     .RegisterType<INotificationMessage, NotificationMessage>()
                     .RegisterType<LifecycleLeafLogic>()
                     .RegisterType<LeafPropertiesLogic>()
                     .RegisterType<AutoBuildingSubmissionLogic>()
                     .RegisterType<Application>()
                     // The widget's dossiers read the dashboard's limits: built through the constructor that sets its services.
                     .RegisterType<RecentDossier>(new InjectionConstructor(typeof(IPropertyService), typeof(API.Core.Business.Dashboard), typeof(Microsoft.AspNetCore.Hosting.IHostingEnvironment)))
                     .RegisterType<ApplicationExplorer>()
                     .RegisterType<IGrantedSubmission, VELTATIA.TRS.Common.Region.Core.Base.Logic.GrantedSubmission>()
                     .RegisterType<StatusUtility>()
                     .RegisterType<VELTATIA.TRS.eCTD.Core.Interface.IApplicationControllerService, ApplicationControllerService>()
                     .RegisterType<IEctdApplication, VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication>(new InjectionConstructor())
                     .RegisterType<VELTATIA.TRS.Common.Region.Core.Base.Interface.IMyReview, VELTATIA.TRS.Common.Region.Core.Base.Logic.MyReview>(new InjectionConstructor())
                     // The eCTD licence the business asks for, unnamed and by product name.
                     .RegisterFactory<GARVANEX.License.Interface.ILicense>(c => c.Resolve<ILicenseService>(nameof(TrsProducts.eCTDXPress)).License)
                     .RegisterFactory<GARVANEX.License.Interface.ILicense>(nameof(TrsProducts.eCTDXPress), c => c.Resolve<ILicenseService>(nameof(TrsProducts.eCTDXPress)).License)
                     ;

            // Common services no package registered; in the root container, as the explorer
            // controller, which the root builds, takes the preference settings. The regional
            // objects (RegionalObject, as the Admin package maps them), as the clone selections and
            // the submission privileges ask them.
            (container.Parent ?? container).RegisterType<VELTATIA.TRS.Common.Region.Core.Base.Interface.IPreferenceSettings, VELTATIA.TRS.Common.Region.Core.Base.Logic.PreferenceSettings>()
                     .RegisterType<IFavorite, Favorite>()
                     .RegisterType<ITemplateMapping, TemplateMapping>()
                     .RegisterType<ITemplateManager, ServerTemplateManager>()
                     .RegisterType<ILockSection, LockSection>()
                     .RegisterType<ISubmission, VELTATIA.TRS.Common.Core.Logic.Submission>()
                     .RegisterType<IRegionalObject, VELTATIA.TRS.Common.Region.Core.Base.Logic.RegionalObject>(new InjectionConstructor());
        }

        /// <summary>
        /// Creates Unity instance of invocation
        /// </summary>
        /// <param name="container"></param>
        private void RegisterInstances(IUnityContainer container) {
            // Each call resolves the named ApplicationLoader registration. The ParameterOverride
            // names "appController" and "app" must match the constructor's parameter names, or
            // Unity will not use the arguments passed in.
            container.RegisterInstance<Func<IApplicationLoader, IEctdApplication, ApplicationLoader>>((IApplicationLoader appController, IEctdApplication app) =>
                                        container.Resolve<ApplicationLoader>("ContructorApplicationLoader", new ParameterOverride("appController", appController), new ParameterOverride("app", app)));

            // Two factories are chained here. One builds ApplicationLoaderByNodeGroup from an
            // object and OpenFlag through its two-parameter named registration. The other builds
            // StatusUtility from a new folder status and a new leaf status.
            container.RegisterInstance<Func<object, OpenFlag, ApplicationLoaderByNodeGroup>>((object appObject, OpenFlag flags) =>
                                        container.Resolve<ApplicationLoaderByNodeGroup>("ContructorApplicationLoaderByNodeGroup2Params", new ParameterOverride("appObject", appObject), new ParameterOverride("flags", flags)))
                            .RegisterInstance<Func<FolderStatus, LeafStatus, StatusUtility>>((FolderStatus newFolderStatus, LeafStatus newLeafStatus) =>
                                        container.Resolve<StatusUtility>("ContructorStatusUtility", new ParameterOverride("newFolderStatus", newFolderStatus), new ParameterOverride("newLeafStatus", newLeafStatus)));

            // Builds a FolderObjectLoader for a given tree node through the named single-parameter
            // registration. The override name "node" must match the constructor parameter.
            container.RegisterInstance<Func<EctdTreeNode, FolderObjectLoader>>((EctdTreeNode node) =>
                            container.Resolve<FolderObjectLoader>("CreateFolderObjectLoader1Param", new ParameterOverride("node", node)));

            // Resolves FolderLoader by the name ConstructorFolderLoaderWithFolderObjectLoader and
            // passes the given loader as the "appController" argument.
            container.RegisterInstance<Func<FolderObjectLoader, FolderLoader>>((FolderObjectLoader appController) =>
                container.Resolve<FolderLoader>("ConstructorFolderLoaderWithFolderObjectLoader", new ParameterOverride("appController", appController)));

            // Builds an EctdStudyTreeNode for a node type through the name
            // ContructorEctdStudyTreeNode, passing the type as the "elnerenNodeType" argument.
            container.RegisterInstance<Func<ELNERENNodeType, EctdStudyTreeNode>>((ELNERENNodeType elnerenNodeType) =>
                container.Resolve<EctdStudyTreeNode>("ContructorEctdStudyTreeNode", new ParameterOverride("elnerenNodeType", elnerenNodeType)));

            // Turns application data from the FdkwsService into an ApplicationEntry by resolving
            // ContructorApplicationEntryParam with the data as the "application" argument.
            container.RegisterInstance<Func<Common.FirstDoc.Services.FdkwsService.FdkProductRegulatoryApplicationData, ApplicationEntry>>
                (
                (Common.FirstDoc.Services.FdkwsService.FdkProductRegulatoryApplicationData application) => 
                                        container.Resolve<ApplicationEntry>("ContructorApplicationEntryParam",
                                                                              new ParameterOverride("application", application))
                                        );

            // Builds a ProductEntry from its docbase entry and product data. The two overrides
            // feed the constructor parameters "docbase" and "product".
            container.RegisterInstance<Func<DocbaseEntry, Common.FirstDoc.Services.FdkwsService.FdkProductData, ProductEntry>>
                                        ((DocbaseEntry docbase, Common.FirstDoc.Services.FdkwsService.FdkProductData product) => container.Resolve<ProductEntry>("ContructorProductEntryParam",
                                                                                   new ParameterOverride("docbase", docbase),
                                                                                   new ParameterOverride("product", product))
                                                  );

            // The lambda's explicitly typed parameters give it a natural delegate type. It is
            // therefore registered as a Func of string, int, string, bool, string, string and bool
            // that returns DocbaseEntry, and callers must request exactly that delegate type. Each
            // of the seven values is passed to the named registration by parameter name.
            container.RegisterInstance
                (
                 ((string url, int timeout, string docbase, bool fdrdOnly, string userName, string password, bool retrieveOnDemand)
                        => container.Resolve<DocbaseEntry>("ContructorDocbaseEntryParam",
                                                            new ParameterOverride("url", url),
                                                            new ParameterOverride("timeout", timeout),
                                                            new ParameterOverride("docbase", docbase),
                                                            new ParameterOverride("fdrdOnly", fdrdOnly),
                                                            new ParameterOverride("userName", userName),
                                                            new ParameterOverride("password", password),
                                                            new ParameterOverride("retrieveOnDemand", retrieveOnDemand))));
        }

        /// <summary>
        /// Create instance of commands
        /// </summary>
        /// <param name="container"></param>
        private void RegisterCommands(IUnityContainer container) {
            // The convention exports every type derived from ICommand as ICommand, so command
            // classes need no export attributes of their own.
            var conventionBuilder = new ConventionBuilder();
            conventionBuilder.ForTypesDerivedFrom<ICommand>().Export<ICommand>();

            // GetType() gives the runtime type, so the scan covers the assembly of the actual
            // package class, which is this one unless the package is subclassed elsewhere.
            var configuration = new ContainerConfiguration().WithAssembly(GetType().Assembly, conventionBuilder);

            // The System.Composition container builds one instance of each command, and those
            // instances are used here only to read their runtime type and Name.
            var commands = configuration.CreateContainer().GetExports<ICommand>();

            //Register all commands
            foreach (var command in commands)
            {
                // Each command is registered under its own Name, so ICommand is resolved by that
                // name and Unity builds a fresh instance each time. If two commands share a Name,
                // only the later registration remains.
                container.RegisterType(typeof(ICommand), command.GetType(), command.Name);
            }
        }
        #endregion
    }
}
