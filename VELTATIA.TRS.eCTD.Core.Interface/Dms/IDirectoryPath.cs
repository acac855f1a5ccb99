/*
 * Declares a disposable directory path built on IPath. Its factory and combine operations yield
 * either another directory path or a file path that carries a document type and optional labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    public interface IDirectoryPath : IPath, IDisposable
    {
        IDirectoryPath Create(string driver, string volume, string directory);
        IDirectoryPath Combine(global::System.String path);
        IFilePath Combine(string path, bool isFile, DocumentType documentType, Label[] labels = null);
        string FullNameWithoutVolume { get; }
    }
}
