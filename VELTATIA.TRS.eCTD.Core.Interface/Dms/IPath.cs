/*
 * Declares the disposable path shared by file and directory paths: full name with and without the
 * volume, name, driver, volume, parent directory path, and root and validity flags.
 * GetRelativeName expresses this path against a base path, and Create builds a path from a
 * DmsObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    public interface IPath : IDisposable
    {
        string FullName { get; }
        string FullNameWithoutVolume { get; }
        string Volume { get; }
        string Name { get; }
        string GetRelativeName(IPath baseDirectory);
        bool IsValid { get; }
        bool IsFileSystem { get; }
        bool IsRoot { get; }
        IPath Create(DmsObject dmsObject);
        string Driver { get; }
        IDirectoryPath Parent { get; }
    }
}
