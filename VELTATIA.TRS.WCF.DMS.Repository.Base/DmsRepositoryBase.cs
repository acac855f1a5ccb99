/*
 * Wraps calls to a DMS driver service in a repository base class and supplies the factory that
 * builds those services. Each repository method gets a fresh driver service through
 * DmsRepositoryFactory and opens it when it is a WCF client channel. It then makes its calls
 * inside a logging timer and passes the service to CloseProxy in a finally block whenever one was
 * created. The factory builds services from a delegate that Unity injects as a property. It keeps
 * only the latest instance it handed out, and its Dispose releases that instance before clearing
 * the delegate.
 */
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Reflection;
using VELTATIA.TRS.Common.Logging.Timer;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using Unity;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository
        where T : DmsRepositoryFactory
    {
        #region Data Members
        /// <summary>
        /// Static fields in a generic class are separate for each closed type, so every
        /// DmsBaseRepository&lt;T&gt; for a different T has its own logger field.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region DDI Configs
        /// <summary>
        /// Both capability flags default to true; a derived driver repository overrides them to
        /// report that a feature is not supported.
        /// </summary>
        public virtual bool CanSupportAttribute { get; } = true;
        public virtual bool CanSupportVersion { get; } = true;
        #endregion

        #region Constructors
        protected DmsBaseRepository()
        {
          
        }
        #endregion

        /// <summary>
        /// Returns true only when the volume login succeeds and, if the volume name carried a path,
        /// that path is accessible. It changes the caller's volume and credential objects along the
        /// way, and keeps those changes even when it later returns false.
        /// </summary>
        public virtual bool VerifyVolumeLogin(DmsCredential credential, DmsVolume volume, string username, string password)
        {
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VerifyVolumeLogin"))
            {
                try
                {
                    // Only a service that is a WCF client channel is opened explicitly; other
                    // implementations are used as they are.
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // The full volume name is split into a volume part and a path part. For
                    // example, a name that yields volume V and path P logs in to V and then checks
                    // access to P.
                    var splitFullName = dmsDriverService.SplitFullName(credential, volume.Name);
                    var path = splitFullName.Path;
                    var correctedVolume = splitFullName.Volume;
                    if(!string.IsNullOrEmpty(correctedVolume))
                    {
                        volume.Name = correctedVolume;
                        // Reading DmsMappings[0] assumes at least one mapping. With an empty list,
                        // the exception is caught below and the method returns false.
                        credential.DmsMappings[0].Volume = correctedVolume;
                    }
                    var volumeLoginResponse = dmsDriverService.VolumeLogin(credential, volume, username, password, false);
                    if (volumeLoginResponse.Success)
                    {
                        // With no path to check, a successful login is enough. In that case
                        // IsLoggedOn and the encrypted password are left unset.
                        if (string.IsNullOrEmpty(path))
                        {
                            return true;
                        }
                        volume.IsLoggedOn = true;
                        IEncodeString encodedString = CryptographyProvider.InitializeFactories().ExecuteCreation(EncryptionConfiguration, password, false, username);
                        var encryptedPassword = encodedString.EncryptValue;
                        // The encrypted password is stored in the first mapping before the access
                        // check, so VolumeHasAccess receives the credential that carries it.
                        credential.DmsMappings[0].EncryptedPassword = encryptedPassword;
                        var response = dmsDriverService.VolumeHasAccess(credential, volume, path);
                        if (response.Result)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure here, including faults from the driver, is reported to the
                    // caller only as false after logging.
                    if (Log.IsErrorEnabled) Log.Error("VerifyVolumeLogin threw exception: ", ex);
                    return false;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }
        public virtual string GetNativeUrlRepository(DmsCredential cachedCredential, DmsFile dmsFile)
        {
            string nativeUrl = string.Empty;
            IDmsDriverService drvService = null;
            // Timing and error logs for this method appear under the VolumeGetDmsObjectFromID
            // label, not under the method's own name.
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDmsObjectFromID"))
            {
                try
                {
                    drvService = DmsRepositoryFactory.Create();
                    (drvService as IClientChannel)?.Open();
                    nativeUrl = drvService.GetNativeUrlRepository(cachedCredential, dmsFile);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObjectFromID threw exception: ", ex);
                    // Unlike VerifyVolumeLogin, this method rethrows, so driver faults reach the
                    // caller.
                    throw;
                }
                finally
                {
                    if (drvService != null)
                    {
                        CloseProxy(drvService);
                    }
                }
            }
            return nativeUrl;
        }

        public virtual string GetConfigValue(string key)
        {
            IDmsDriverService drvService = null;
            using (LogTimerFactory.DMSTimer(Log, "GetConfigValue"))
            {
                try
                {
                    drvService = DmsRepositoryFactory.Create();
                    (drvService as IClientChannel)?.Open();
                    var response = drvService.GetConfigValue(key);
                    if (response.Success)
                    {
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("GetConfigValue failed: " + response.Message);
                    // The fault thrown here passes through the catch below, so a failed response
                    // is logged twice before it reaches the caller.
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetConfigValue threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (drvService != null)
                    {
                        CloseProxy(drvService);
                    }
                }
            }
        }
    }

    //We use an interface so that we don't have to declare individual ones for our repository
    //class, such as IDmsRepositoryFactory<IXyzDriver>
    //We also use it as a base class here so that we can manage the dispose pattern, and factory
    //itself in one place and not keep repeating it for every driver
    public abstract class DmsRepositoryFactory : IDmsRepositoryFactory
    {
        private bool disposed;

        #region Constructors
        public DmsRepositoryFactory()
        { }
        #endregion

        #region Dependency Injection
        /// <summary>
        /// Unity sets this delegate through property injection. Create calls it once per request
        /// for a new service.
        /// </summary>
        [Dependency]
        public Func<IDmsDriverService> GetServiceFactory { get; set; }
        #endregion
        #region Properties
        /// <summary>
        /// Fixed full name of the WCF contract that the driver services implement; derived
        /// factories supply only the endpoint name.
        /// </summary>
        public string ContractName => "VELTATIA.TRS.WCF.DMS.Contract.IDmsDriverService";
        public abstract string EndPointName { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// A new service is created from the injected delegate on each call; with no delegate set
        /// this returns null.
        /// </summary>
        public virtual IDmsDriverService Create()
        {
            _dmsServiceFactory = GetServiceFactory?.Invoke();
            // The latest instance is kept in this field so that Dispose can release it.
            return _dmsServiceFactory;
        }

        #endregion

        #region Dispose Members

        public void Dispose()
        {
            Dispose(true);
            // The finalizer call is suppressed because cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. Only the last service returned by Create
        /// is disposed; earlier ones are not tracked here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _dmsServiceFactory?.Dispose();
                }
                // Clearing the delegate makes any later Create return null. VerifyVolumeLogin then
                // fails with a caught exception and returns false.
                GetServiceFactory = null;
                disposed = true;
            }
        }
        #endregion
        #region Members
        private IDmsDriverService _dmsServiceFactory = null;
        #endregion
    }

}
