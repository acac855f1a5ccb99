/*
 * Looks up the current rendition of the item at a path under a base directory and exposes its
 * local file path. The DMS lookup runs lazily on the first LocalPath access, through a service
 * helper resolved once from the injected factory. A rendition that is found is cached.
 */
using System;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using log4net;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.ServiceModel;
using Unity;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class Rendition : IRendition
    {
        [Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }
        #region prop
        private IServiceHelper _serviceHelper;

        protected IServiceHelper ServiceHelper
        {
            get
            {
                // Resolved on first use and kept. It stays null when no factory was injected, and
                // Handle then fails, logs and rethrows.
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper.Invoke( );
                }
                return _serviceHelper;
            }
        }
        #endregion
        #region Fields
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDirectory _baseDirectory = null;
        private readonly string _path = null;
        private DmsRendition _rendition = null;
        #endregion

        #region CTOR
        [InjectionConstructor]
        public Rendition()
        {
        }

        /// <summary>
        /// Both arguments are required. The parameterless constructor used by the container leaves
        /// them null, so Handle cannot succeed on such an instance.
        /// </summary>
        public Rendition(IDirectory baseDirectory, string path)
        {
            if (baseDirectory == null)
                throw new ArgumentNullException("baseDirectory");
            if (path == null)
                throw new ArgumentNullException("path");

            _baseDirectory = baseDirectory;
            _path = path;
        }
        #endregion

        #region IRendition
        public string LocalPath
        {
            get
            {
                DmsRendition dmsRendition = Handle;
                // Null when the repository found no rendition.
                return (dmsRendition != null) ? dmsRendition.FilePath : null;
            }
        }
        #endregion

        #region Privates
        private DmsRendition Handle
        {
            get
            {
                // Only a non-null result is cached, so when no rendition is found every later
                // access queries the repository again. The query passes a new, empty DocumentType,
                // and failures are logged and rethrown.
                if (_rendition == null)
                {
                    try
                    {
                        using (LogTimerFactory.DMSTimer(Log, nameof(Handle)))
                        {
                            using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
                            {
                                _rendition = metaRepository.FolderSelectSingleCurrentRenditionWithDocumentType(_baseDirectory.Handle, _path, new DocumentType());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("Handle threw exception: ", ex);
                        throw;
                    }

                }
                return _rendition;
            }
        }
        #endregion
    }
}
