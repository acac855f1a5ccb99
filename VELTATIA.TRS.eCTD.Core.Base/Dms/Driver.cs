/*
 * Represents a named document management driver and keeps the volumes opened through it. Volumes
 * are stored in a hashtable keyed by lower-cased name, so lookups ignore case. OpenVolume returns
 * a stored volume when one exists; otherwise it fetches the volume's metadata from the repository
 * at this driver's service endpoint, builds an IVolume through the injected factory and stores it.
 * Open resolves a driver by name through the given context and throws DriverNotFoundException when
 * none is found.
 */
using System;
using System.Collections;
using System.Reflection;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Unity;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class Driver : IDriver
    {

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IConfigurationSettings, String, DmsVolume, IVolume> CreateVolume { get; set; }

        /// <summary>
        /// Keys are lower-cased volume names; AddVolume keeps the first volume stored under each
        /// key.
        /// </summary>
        protected readonly Hashtable _volumes = new Hashtable();
        /// <summary>
        /// Stays null when the parameterless injection constructor is used.
        /// </summary>
        protected string _name = null;

        [InjectionConstructor]
        public Driver()
        {

        }

        public Driver(String name)
        {
            this._name = name;
        }

        public virtual IVolume OpenVolume(IConfigurationSettings settings, String name)
        {
            // An empty name is rejected with ArgumentNullException as well as a null one.
            if (name == null || name.Length == 0)
            {
                ArgumentNullException e = new ArgumentNullException("Name of Driver is null");
                Log.Error("OpenVolume throws exception", e);

                throw e;
            }

            IVolume result = GetVolume(name);
            if (result != null)
                return result;
            DmsVolume volumeInfo;
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "OpenVolume"))
                {
                    using (IDmsMetaRepository dmsMeta = GetServiceHelper.Value.GetDmsMetaRepository())
                    {
                        // The endpoint is chosen by this driver's Name, not by the volume name.
                        String serviceEndPoint = GetServiceHelper.Value.DmsManager.GetDriverServiceEndpoint(Name);
                        volumeInfo = dmsMeta.GetVolume(serviceEndPoint, name);
                    }
                }
            }
            catch (Exception de)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("OpenVolume threw exception: ", de);
                throw;
            }
            // A null result from the repository means the volume is unknown and becomes a
            // VolumeNotFoundException.
            if (volumeInfo == null)
            {
                VolumeNotFoundException e = new VolumeNotFoundException(this, name);
                Log.Error("OpenVolume throws exception", e);

                throw e;
            }
            result = CreateVolume.Invoke(settings, name, volumeInfo);
            // Stores the new volume so the next OpenVolume with the same name, in any letter case,
            // returns it from the table.
            AddVolume(result);
            return result;
        }

        public virtual IVolume GetVolume(String name)
        {
            name = name?.ToLower();
            // A name that is not stored gives null; stored entries are cast to the concrete Volume
            // type.
            Volume result = (Volume)_volumes[name];
            return result;
        }

        public virtual String Name
        {
            get
            {
                return _name;
            }
        }

        public virtual void AddVolume(IVolume volume)
        {
            String driverName = volume?.Name;
            // Volumes that are null or have no name are ignored.
            if (driverName == null) return;
            driverName = driverName.ToLower();
            // A duplicate name, compared without case, leaves the existing entry in place.
            if (!_volumes.Contains(driverName) && volume != null)
                _volumes.Add(driverName, volume);
        }

        public IDriver Open(IContext context, string name)
        {
            // Uses only the context, not this instance's volumes or name.
            IDriver result = context.GetDmsDriver(name);
            if (result == null)
                throw new DriverNotFoundException(name);
            return result;
        }
    }

    /// <summary>
    /// Its message quotes the name, for example "Driver 'X' not found".
    /// </summary>
    public class DriverNotFoundException : Exception
    {
        public DriverNotFoundException(string name) :
            base(string.Format("Driver '{0}' not found", name))
        {
        }
    }
}
