/*
 * Declares the disposable base for document-management entries. Each entry has a parent directory,
 * settings, a name and full name, an object id and a volume, and can be initialized for a
 * submission or deleted. CreateInstance builds a new IFileSystem from a parent directory and a
 * DmsObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface IFileSystem : IDisposable
    {
        IDirectory Parent { get; }
        void Initialize(ISubmissionBase submission);
        void Delete();
        IFileSystem CreateInstance(IDirectory parent, DmsObject obj);
        IConfigurationSettings Settings { get; }
        string Name { get; }
        string FullName { get; }
        bool IsValid { get; }
        string ObjectId { get; }
        IVolume Volume { get; }
    }
}
