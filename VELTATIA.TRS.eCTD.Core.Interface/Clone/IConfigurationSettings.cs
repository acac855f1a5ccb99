/*
 * Extends the core configuration settings with the options for cloning a submission. These include
 * the source application and submission ids, working directories, the server region, which modules
 * and ELNEREN content to include, and the target DTD versions. Further flags cover permissions,
 * link and bookmark standardization, sequence consolidation, incremental cloning, conversion
 * between ELNEREN and node extensions, and leaf id preservation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Clone
{
    using IRegionalObject = VELTATIA.TRS.Common.Core.Interface.IRegionalObject;

    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings
    {
        long ApplicationId { get; }
        long SubmissionId { get; }
        IDirectory DmsWorkingApplicationDirectory { get; }
        IDirectory DmsWorkingSubmissionDirectory { get; }
        VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion { get; }
        bool IncludeModule1 { get; }
        bool IncludeElneren { get; }
        string RegionalDtdVersion { get; }
        string IchDtdVersion { get; }
        bool FullPermissions { get; }
        bool StandardizeLinkAndBookmark { get; }
        bool ConsolidateSequences { get; }
        bool IsNeedToConsolidateSequences { get; }
        bool IncrementalClone { get; }
        string FileExistAction { get; }
        /// <summary>
        /// Each direction of conversion has its own flag; IElneren offers ConvertToNodeExtension
        /// and CopyToNodeExtenstion for that side.
        /// </summary>
        bool ConvertELNERENToNodeExtension { get; }
        bool ConvertNodeExtensionToELNEREN { get; }
        bool PreserveLeafID { get; }
        ArrayList ExclusiveLeaves { get; }
        string Region { get; }
        /// <summary>
        /// Scores a folder object against a StringDictionary of values as a byte, so every score
        /// lies between 0 and 255; the compile settings declare the same method.
        /// </summary>
        byte FolderGetMatchScore(VELTATIA.TRS.Common.Core.Interface.IFolderObject folder, StringDictionary values);
        IRegionalObject GetRegionalObject(long applicationId);
        bool IncludeModule2 { get; }
        bool IncludeModule3 { get; }
        bool IncludeModule4 { get; }
        bool IncludeModule5 { get; }
    }
}
