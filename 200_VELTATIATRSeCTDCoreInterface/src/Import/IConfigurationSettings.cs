using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    using IServerRegionDtd = VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd;

    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, IDisposable
    {
        bool SetFinalStatus { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory DmsWorkingApplicationDirectory { get; }
        string SourceApplicationName { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory DmsWorkingSubmissionDirectory { get; }
        IServerRegionDtd ServerRegion { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Xml.IIndexXmlDocument IndexXmlDocument { get; set; }
        VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument RegionalXmlDocument { get; set; }
        ISequenceNumber SourceSequence { get; }
        void ResetDmsWorkingSubmissionDirectory();
        Byte FolderGetMatchScore(IFolderObject folder, StringDictionary values);
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectoryPath DmsCopyPath { get; }
        ISequenceNumber TargetSequence { get; }
    }
}
