/*
 * Declares the client package, which extends the shared Package IClientMefPackage with settable
 * properties for the metadata service, EctdIchDtd, summary view, placeholder, node extension
 * commands, leaf, template, list comparer and publishing members. Two of these entries are Func
 * factories that callers invoke to get an IMetaDataService or an IClientIchMetadata.
 */
using System;
using VELTATIA.TRS.Common.ICH.Base.Interface.Services;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Pub.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Placeholder.Logic;

namespace VELTATIA.TRS.Common.ICH.Package.Interface
{
    public interface IClientMefPackage : VELTATIA.TRS.Common.Package.Interface.IClientMefPackage
    {
        Func<IMetaDataService> MetaDataService { get; set; }
        eCTD.ICH.Base.Interface.IClientIchDtd EctdIchDtd { get; set; }
        ISummaryView SummaryViewLogic { get; set; }
        /// <summary>
        /// Written in full because, inside this namespace, a bare Common resolves to the
        /// VELTATIA.TRS.Common namespace before it reaches the imported Common type.
        /// </summary>
        VELTATIA.TRS.eCTD.Placeholder.Logic.Common PlaceHolderCommon { get; set; }
        eCTD.Core.Interface.IAddNodeExtensionCommandLogic AddNodeExtensionCommandLogic { get; set; }
        eCTD.Core.Interface.IEditNodeExtensionCommandLogic EditNodeExtensionCommandLogic { get; set; }
        Common.Core.Interface.ILeafObject LeafObject { get; set; }
        Common.Core.Interface.IEctdTemplate EctdTemplate { get; set; }
        ISM.ICH.Base.Interface.IListViewItemComparerLogic IsmListViewItemComparerLogic { get; set; }
        Core.Interface.IPubFromEctdWorker PubFromEctdWorkerLogic { get; set; }
        Core.Interface.IPubAppSummary PubAppSummaryLogic { get; set; }
        Func<IClientIchMetadata> PubIchMetadata { get; set; }
    }
}
