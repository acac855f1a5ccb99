/*
 * Extends the general configuration with state for import. It holds the source application name
 * and sequence, the DMS working directories for application and submission, the copy path and the
 * server region. It also holds the index and regional XML documents, which are settable so they
 * can be attached once loaded. It is disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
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
        /// <summary>
        /// DmsWorkingSubmissionDirectory is read-only, so this reset is the contract's only way to
        /// affect it.
        /// </summary>
        void ResetDmsWorkingSubmissionDirectory();
        /// <summary>
        /// Returns a Byte, so any match score lies between 0 and 255.
        /// </summary>
        Byte FolderGetMatchScore(IFolderObject folder, StringDictionary values);
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectoryPath DmsCopyPath { get; }
    }
}
