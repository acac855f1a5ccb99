using System.Collections.Concurrent;
using System.Threading;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class RegistryFactory
	{
        #region Properties

        [Dependency]
		public System.Func<string, IRegistry> CreateTrsRegistry { get; set; }
		
        [Dependency]
        public System.Func<ICacheFactory> GetCacheFactory { get; set; }

        #endregion

        #region Private

        private readonly ILog Log = LogManager.GetLogger(typeof(RegistryFactory));
        #endregion

		[InjectionConstructor]
		public RegistryFactory()
		{
		}

        /// <summary>
        /// Registries are cached by name for the logical call flow (one request, one job), which
        /// follows the flow across awaits and thread switches: the steps of one operation get the
        /// same instance, two requests never share one. (Keyed by managed thread id, async requests
        /// that hop threads used, changed and saved one registry at once.)
        /// </summary>
        public IRegistry CreateRegistry(string name)
        {
			if (Registries.Value == null) Registries.Value = new ConcurrentDictionary<string, IRegistry>();
			return Registries.Value.GetOrAdd(name, key =>
			{
				Log.DebugFormat("GARVANEX.IRegistry: {0}", key);
				return CreateTrsRegistry(key);
			});
		}

		private static readonly AsyncLocal<ConcurrentDictionary<string, IRegistry>> Registries = new AsyncLocal<ConcurrentDictionary<string, IRegistry>>();

		/// <summary>
		/// Drops the registries cached for this call flow.
		/// </summary>
		internal void Flush()
		{
			Registries.Value = null;
		}
	}
}
