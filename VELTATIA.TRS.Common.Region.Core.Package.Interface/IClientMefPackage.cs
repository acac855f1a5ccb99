/*
 * Extends the common client package contract with the region-specific pieces a client needs. These
 * include the eCTD command logics (lifecycle, reactivation, special subfolders, node extensions,
 * element-name copying), placeholder-template import and the regional DTD. It also covers leaf and
 * folder objects, publishing import from eCTD, the ISM hierarchy and list comparer, the sequence
 * tracking report and a profile. Every member is a settable property, so the package is filled in
 * from outside and then read by its users.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Placeholder.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Interface
{
    public interface IClientMefPackage : VELTATIA.TRS.Common.Package.Interface.IClientMefPackage
    {
        IRemoveApplicationDlgLogic RemoveApplication { get; set; }
        IPrimarySubmissionLogic EctdPrimarySubmissionLogic { get; set; }
        VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegionDtd EctdRegionDtd { get; set; }
        ICreateSpecialSubFoldersCommandLogic EctdCreateSpecialSubFoldersCommandLogic { get; set; }
        ILifeCycleCommandLogic EctdLifeCycleCommandLogic { get; set; }
        ICopyElementNameCommandLogic CopyElementNameCommandLogic { get; set; }
        IReactivateCommandLogic EctdReactivateCommandLogic { get; set; }
        ISummaryView SummaryViewLogic { get; set; }
        IImportPlaceholderTemplateLogic EctdImportPlaceholderTemplate { get; set; }
        ILeafObject LeafObject { get; set; }
        IFolderObject FolderObject { get; set; }
        IEctdTemplate EctdTemplate { get; set; }
        ICloneSettingLogic CloneSettingLogic { get; set; }
        IAddNodeExtensionCommandLogic AddNodeExtensionCommandLogic { get; set; }
        IEditNodeExtensionCommandLogic EditNodeExtensionCommandLogic { get; set; }
        IDocViewDocument DocViewDocument { get; set; }
        VELTATIA.TRS.eCTD.Placeholder.Logic.Common PlaceHolderCommon { get; set; }
        FrameworkCommon FrameworkCommonLogic { get; set; }
        /// <summary>
        /// RegionalMetadata, XMLNode and PubRegionalMetadata are delegates rather than objects:
        /// callers invoke them to get an instance. The two IClientRegionalMetadata types come from
        /// different namespaces, eCTD and Pub.
        /// </summary>
        Func<VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegionalMetadata> RegionalMetadata { get; set; }
        Func<IXMLNode> XMLNode { get; set; }
        IImportEctdLogic PubImportEctdLogic { get; set; }
        IPubFromEctdWorker PubFromEctdWorkerLogic { get; set; }
        Func<VELTATIA.TRS.Pub.Region.Core.Base.Interface.IClientRegionalMetadata> PubRegionalMetadata { get; set; }
        IListViewItemComparerLogic IsmListViewItemComparerLogic { get; set; }
        IIsmHierarchy IsmHierarchy { get; set; }
        ISequenceTrackingReport SequenceTrackingReport { get; set; }
        IProfile Profile { get; set; }
    }
}
