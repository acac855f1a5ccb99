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
        /// Registries are cached by name and managed thread id, giving each thread its own instance
        /// per name, e.g. key "Name: Main, ThreadId: 7". A reused thread id gets the instance
        /// already cached for it.
        /// </summary>
        public IRegistry CreateRegistry(string name)
        {
			var cacheManager = GetCacheFactory().GetCacheManager(typeof(RegistryFactory).FullName);
			var key = string.Format("Name: {0}, ThreadId: {1}", name, Thread.CurrentThread.ManagedThreadId);
			var registry = (IRegistry)cacheManager.GetData(key);

			if (registry == null)
			{
				registry = CreateTrsRegistry(name);
				cacheManager.AddOrUpdate(key, registry);
				Log.DebugFormat("GARVANEX.IRegistry: {0}", key);
			}
			return registry;
		}

		/// <summary>
		/// Clears the whole cache manager, dropping cached registries for every name and thread.
		/// </summary>
		internal void Flush()
		{
			GetCacheFactory().GetCacheManager(typeof(RegistryFactory).FullName).ClearCache();
		}
	}
}
