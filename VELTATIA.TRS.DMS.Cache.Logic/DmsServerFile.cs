/*
 * Wraps one DmsFile and answers questions about it, some straight from the wrapped object's fields
 * and others by calling DMS services obtained through the injected ServiceHelper factory.
 * FileBaseCache calls its DmsServerFile factory in both GetCachePath and Register, then reads the
 * driver name, volume, object ID, times, checksum and attributes from the result to build and
 * check cache entries. The wrapped file must be set before any member is read, either by the
 * constructor that takes a DmsFile or by Initiazlize. The service-backed members also need
 * ServiceHelper to be assigned.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.DMS.Cache.Logic
{
    /// <summary>
    /// Holds no state beyond the wrapped DmsFile, so every service-backed member makes a new call
    /// each time it is read.
    /// </summary>
    public class DmsServerFile
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DmsFile _dmsFile;

        /// <summary>
        /// The factory is invoked on every service-backed access; if it was never assigned, those
        /// members throw NullReferenceException when they call it.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// This is the constructor Unity uses, so a container-built instance starts with no DmsFile
        /// until Initiazlize supplies one.
        /// </summary>
        [InjectionConstructor]
        public DmsServerFile()
        {
        }

        /// <summary>
        /// A null dmsFile is only logged at debug level; the exception is never thrown and the null
        /// is stored.
        /// </summary>
        public void Initiazlize(DmsFile dmsFile)
        {
            if (dmsFile == null)
            {
                var exception = new ArgumentNullException("dmsFile is null");
                if (Log.IsDebugEnabled)
                    Log.Debug("DmsServerFile constructor threw exception", exception);
            }

            _dmsFile = dmsFile;
        }

        /// <summary>
        /// This constructor does not assign ServiceHelper, so the service-backed members need it
        /// set separately.
        /// </summary>
        public DmsServerFile(DmsFile dmsFile)
        {
            _dmsFile = dmsFile;
        }

        /// <summary>
        /// Queries the DMS manager on every access; not cached.
        /// </summary>
        public string DriverName
        {
            get
            {
                // The driver is looked up by the file's repository name, not by its volume.
                return ServiceHelper().DmsManager.GetDriverName(_dmsFile.DmsRepositoryName);
            }
        }

        /// <summary>
        /// The null-conditional returns a null VolumeName for a file with no Volume, and
        /// FileBaseCache's index lookups receive that null.
        /// </summary>
        public String VolumeName => _dmsFile.Volume?.Name;
        public String NativeObjectID => _dmsFile.NativeObjectID;
        public DateTime LastWriteTime => _dmsFile.LastWriteTime;
        public DateTime CreationTime => _dmsFile.CreationTime;

        /// <summary>
        /// Returns null when the server reports no attributes. Each access opens and disposes a
        /// repository.
        /// </summary>
        public IList<DmsAttributeInfo> Attributes
        {
            get
            {
                using (var dmsMetaRepository = ServiceHelper().GetDmsMetaRepository())
                {
                    IList<DmsAttributeInfo> attributes = null;
                    var fileAttributes = dmsMetaRepository.FileGetAttributes(_dmsFile);

                    if (fileAttributes != null)
                    {
                        // Cast throws InvalidCastException if any returned item is not a
                        // DmsAttributeInfo.
                        attributes = fileAttributes.Cast<DmsAttributeInfo>().ToList();
                    }

                    return attributes;
                }
            }
        }

        public string ContentType => _dmsFile.ContentType;

        public long Size => _dmsFile.Size;

        public DateTime GetModifiedTime(string contentType)
        {
            // Each call opens a fresh meta repository, which the using block disposes after the
            // single query.
            using (var dmsMetaRepository = ServiceHelper().GetDmsMetaRepository())
            {
                return dmsMetaRepository.FileGetModifiedTime(_dmsFile, contentType);
            }
        }

        public string GetChecksum(string contentType)
        {
            using (var dmsMetaRepository = ServiceHelper().GetDmsMetaRepository())
            {
                return dmsMetaRepository.FileGetChecksum(_dmsFile, contentType);
            }
        }

        public void GetFile(string contentType, string path, string checksum)
        {
            using (var dmsMetaRepository = ServiceHelper().GetDmsMetaRepository())
            {
                try
                {                    
                    // Downloads the given content type into path, passing checksum through to the
                    // repository call unchanged.
                    dmsMetaRepository.FileGetFileWithContentType(_dmsFile, contentType, path, checksum);
                }
                catch (Exception ex)
                {
                    if (Log.IsDebugEnabled)
                        Log.Debug("DmsServerFile constructor threw exception", ex);
                    // Rethrowing with "throw ex" resets the exception's stack trace.
                    throw ex;
                }
            }
        }
    }
}
