/*
 * Declares a disposable DMS volume agent. It is opened from configuration settings plus a path, a
 * driver name and object ID, or a DMS volume. It exposes credentials and login operations, and
 * looks up files by object or chronicle ID. It also creates directories, maps between extensions
 * and content types, and gives access to its driver and cache removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.eCTD.Core.Interface;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface IVolume : IDisposable
    {
        /// <summary>
        /// The three Open overloads differ only in how the volume is identified, and each also
        /// takes configuration settings.
        /// </summary>
        IVolume Open(IConfigurationSettings settings, IPath path);
        IVolume Open(IConfigurationSettings settings, string driverName, string objectId);
        IVolume Open(IConfigurationSettings settings, DmsVolume dmsVolume);
        string UserName { get; }
        string Password { get; }
        /// <summary>
        /// Login can be called with no argument, a path, or an object ID; LoginDms is a separate
        /// member.
        /// </summary>
        void Login();
        void Login(IPath path);
        void Login(string objId);
        string Name { get; }
        bool IsFile(string objId);
        bool HasFile(string objId);
        /// <summary>
        /// This overload adds a statusOfFile flag.
        /// </summary>
        bool HasFile(string objId, bool statusOfFile);
        /// <summary>
        /// labels defaults to null.
        /// </summary>
        DmsFile GetFileFromObjectId(string objectId, Label[] labels = null);
        /// <summary>
        /// Here labels must be passed, while jobID defaults to null.
        /// </summary>
        DmsFile GetFileFromChronicleId(string chronicleId, Label[] labels, string jobID = null);
        IDirectory CreateDirectory(IDirectoryPath path);
        DmsVolume Handle { get; }
        IDirectory RootDirectory { get; }
        /// <summary>
        /// GetContentType and GetExtension convert between an extension string and a DMS
        /// ContentType.
        /// </summary>
        ContentType GetContentType(string extension);
        string GetExtension(ContentType contentType);
        IDriver Driver { get; }
        void RemoveFromCache(string objId);
        void LoginDms();
    }
}
