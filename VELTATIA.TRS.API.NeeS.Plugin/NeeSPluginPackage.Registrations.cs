/*
 * Registers the publishing logic classes, maps the framework interfaces they need to
 * implementations, and adds factory delegates for granted objects and workers. Each factory is one
 * shared delegate that captures the container. Every call creates the object from the caller's
 * arguments, then BuildUp fills its injected members from the same container. The lambdas read the
 * container only when invoked. So registrations that FluentConfigurationOfUnity adds after this
 * method, such as the commands and IConfig, are already in place for the objects they build.
 */
using System;
using System.Collections;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Logic.WorkerProcess;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.NeeS.Plugin
{
    public partial class NeeSPluginPackage
    {
        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        partial void RegisterObjects(IUnityContainer container)
        {
            // A concrete class registered with no interface can be resolved by its class; Unity
            // chooses its constructor and fills its [Dependency] members. The IEctdApplication
            // mapping passes an empty InjectionConstructor, so Unity calls the parameterless
            // constructor instead of the one with the most parameters. The two CheckForPdfWorker
            // factories are told apart by their delegate types. For example, calling the
            // Func<bool, IPublication, CheckForPdfWorker> with (true, pub) runs new
            // CheckForPdfWorker(true, pub) and then BuildUp.
            container.RegisterType<AttachDetachMetadataLogic>()
                     .RegisterType<AutoNumberLogic>()
                     .RegisterType<CheckForPdfAndRenditionLogic>()
                     .RegisterType<CopyPasteNodeLogic>()
                     .RegisterType<DocView>()
                     .RegisterType<JobQueueLogic>()
                     .RegisterType<LeafObject>()
                     .RegisterType<NeeSDocumentUpdateLogic>()
                     .RegisterType<NeeSNodeAttributeLogic>()
                     .RegisterType<NeeSTableManagerLogic>()
                     .RegisterType<PublicationBrowserLogic>()
                     .RegisterType<PublicationCloneLogic>()
                     .RegisterType<PublicationExplorerLogic>()
                     .RegisterType<PublicationExportLogic>()
                     .RegisterType<PublicationImportLogic>()
                     .RegisterType<PublicationIntegration>()
                     .RegisterType<PublicationLogic>()
                     .RegisterType<PublicationPopupCommonLogic>()
                     .RegisterType<PublicationPrivilegeLogic>()
                     .RegisterType<PublicationPropertiesLogic>()
                     .RegisterType<PublicationVolumeLogic>()
                     .RegisterType<SectionMergeLogic>()
                     .RegisterType<SplitDocumentLogic>()
                     .RegisterType<TableNodeLogic>()
                     .RegisterType<TemplateLogic>()
                     .RegisterType<IPublicationBrowserLogic, Pub.Framework.Logic.PublicationBrowserLogic>()
                     .RegisterType<Pub.Main.Interface.IPublicationExplorerLogic, Pub.Main.Logic.PublicationExplorerLogic>()
                     .RegisterType<ICustomObject, Pub.Framework.Logic.Objects.CustomObject>()
                     .RegisterType<Pub.Main.Interface.ISplitDocumentLogic, Pub.Main.Logic.SplitDocumentLogic>()
                     .RegisterType<Pub.Main.Interface.IExportPublication, Pub.Main.Logic.ExportPublicationLogic>()
                     .RegisterType<ITemplateManager, Common.Core.Logic.ServerTemplateManager>()
                     .RegisterType<IEctdApplication, Common.Region.Core.Base.Logic.EctdApplication>(new global::Unity.Injection.InjectionConstructor());

            // The explorer grants the user access to the category, product or publication type it adds.
            container.RegisterInstance<Func<long, DB.Interface.Tables.ObjectType, Common.Data.Interface.IIdObject, IPrivileges, IGrantedObject>>((productId, objectType, target, privileges) =>
                container.BuildUp(new Common.Core.Logic.GrantedObject(productId, objectType, target, privileges)));

            // The worker logics build their workers from the request's arguments; each worker
            // gets its dependencies from this container.
            container.RegisterInstance<Func<DmsFile, IPubNode, bool, PubBrowserIxp3Worker>>((file, node, addAsChild) => container.BuildUp(new PubBrowserIxp3Worker(file, node, addAsChild)))
                     .RegisterInstance<Func<bool, IPublication, CheckForPdfWorker>>((update, publication) => container.BuildUp(new CheckForPdfWorker(update, publication)))
                     .RegisterInstance<Func<bool, IPubNode, IPublication, CheckForPdfWorker>>((update, node, publication) => container.BuildUp(new CheckForPdfWorker(update, node, publication)))
                     .RegisterInstance<Func<Pub.Main.Logic.Commands.TableCommand, Hashtable, IPubNode, TableWorker>>((command, nodes, root) => container.BuildUp(new TableWorker(command, nodes, root)))
                     .RegisterInstance<Func<IPublication, bool, Pub.Region.Core.Base.Interface.ICloneWorker>>((publication, migrateVlm) => container.BuildUp(new Pub.Region.Core.Base.Logic.WorkerProcess.CloneWorker(publication, migrateVlm)))
                     .RegisterInstance<Func<Hashtable, Pub.Framework.Interface.Enums.DocumentUpdateTypes, bool, UpdateDocumentWorker>>((nodes, updateType, force) => container.BuildUp(new UpdateDocumentWorker(nodes, updateType, force)))
                     .RegisterInstance<Func<ICustomObject, ImportWorker>>(customObject => container.BuildUp(new ImportWorker(customObject)))
                     .RegisterInstance<Func<ICustomObject, Pub.Main.Logic.PubFromEctdWorker>>(customObject => container.BuildUp(new Pub.Main.Logic.PubFromEctdWorker(customObject)));
        }
    }
}
