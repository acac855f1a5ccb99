/*
 * Extends the core configuration settings with what an archive run needs: DMS working directories
 * for the application and submission, the server region, and source and target directory paths. It
 * also holds the target working document directory, the target directory, driver and volume, a
 * locator id, a web service URL with its attribute set, and the source application and submission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Archive.IApplication;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Interface.Archive
{
    using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

    /// <summary>
    /// Has the same name as the core interface it extends and differs from it only by namespace.
    /// </summary>
    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings
    {
        IDirectory DmsWorkingApplicationDirectory { get; }
        IDirectory DmsWorkingSubmissionDirectory { get; }
        VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion { get; }
        IDirectoryPath SourceDirectory { get; }
        IDirectoryPath TargetDirectoryPath { get; }
        IDirectory TargetWorkingDocumentDirectory { get; }
        IDirectoryPath SourceWorkingDocumentDirectoryPath { get; }
        string LocatorID { get; }
        string FirstDocWebServiceURL { get; }
        DmsAttributeInfo[] FDAttributes { get; }
        IDirectory TargetDirectory { get; }
        IDriver TargetDriver { get; }
        IVolume TargetVolume { get; }
        /// <summary>
        /// The only settable member; its type is the Archive IApplication aliased above, not
        /// IApplicationBase.
        /// </summary>
        IApplication SourceApplication { get; set; }
        ISubmissionBase SourceSubmission { get; }
    }
}
