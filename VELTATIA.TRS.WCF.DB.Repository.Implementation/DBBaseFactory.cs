using log4net;
using System;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public abstract class DBBaseFactory<T> : VELTATIA.TRS.WCF.DB.Repository.Interface.IDBServiceFactory<T>, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor
        public DBBaseFactory()
        {
        }
        #endregion

        #region Property

        /// <summary>
        /// Unity sets this after construction. Until then, and after Dispose, it is null, and
        /// CreateChannel returns default.
        /// </summary>
        [Dependency]
        public Func<T> GetChannel { get; set; }

        public virtual string ContractName
        {
            get
            {
                return typeof(T).FullName;
            }
        }

        public string EndPointName { get; set; }
        #endregion

        #region Public method
        public T CreateChannel()
        {
            T channel = default(T);
            try
            {
                channel = GetChannel();
            }
            catch (Exception ex)
            {
                // Logged and swallowed. Callers receive default(T), which is null for the
                // interface contracts used here.
                Log.Fatal("CreateChannel throws exception", ex);
            }

            return channel;
        }

        #region "IDisposable Support"
        private bool disposed;

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!disposed)
            {
                if (disposing)
                {
                    // Clearing the delegate makes any later CreateChannel return default instead
                    // of a new channel.
                    GetChannel = null;
                }
                disposed = true;
            }
        }
        #endregion
    }
}
