using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business;

namespace VELTATIA.TRS.API.NeeS.Plugin
{
    public partial class NeeSPluginPackage
    {
        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        partial void RegisterObjects(IUnityContainer container)
        {
            container.RegisterType<AutoNumberLogic>()
                     .RegisterType<CheckForPdfAndRenditionLogic>()
                     .RegisterType<CopyPasteNodeLogic>()
                     .RegisterType<DocView>()
                     .RegisterType<JobQueueLogic>()
                     .RegisterType<LeafObject>()
                     .RegisterType<NeeSDocumentUpdateLogic>()
                     .RegisterType<NeeSNodeAttributeLogic>()
                     .RegisterType<NeeSTableManagerLogic>()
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
                     .RegisterType<TemplateLogic>();
        }
    }
}
