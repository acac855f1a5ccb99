/*
 * Extends the core configuration settings, together with IDisposable, with what a compile run
 * needs. This covers application and submission paths, DMS working and target submission
 * directories, the server region, the source submission name and the compiled PDF version. Flags
 * cover checksum updates, language support, email notification and cumulative submissions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, IDisposable
    {
        bool UpdateChecksum { get; }
        IDirectoryPath ApplicationPath { get; }
        string SourceSubmissionName { get; }
        IDirectory DmsWorkingApplicationDirectory { get; }
        IDirectory DmsWorkingSubmissionDirectory { get; }
        /// <summary>
        /// Application and IsCumulativeSubmission are the settable members, so both can change
        /// after the settings object exists.
        /// </summary>
        IApplicationBase Application { get; set; }
        VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion { get; }
        IDirectory TargetSubmissionDirectory { get; }
        IDirectoryPath SubmissionPath { get; }
        PDFVersion CompiledPDFVersion { get; }
        bool IsCumulativeSubmission { get; set; }
        /// <summary>
        /// Returns a byte score for a folder against a StringDictionary of values, the same
        /// signature as in the clone settings.
        /// </summary>
        byte FolderGetMatchScore(IFolderObject folder, StringDictionary values);
        bool SupportLanguage { get; }
        bool SendEmailNotification { get; }
        void ResetDmsWorkingSubmissionDirectory();
    }
}
