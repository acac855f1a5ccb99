using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Diagnostics.CodeAnalysis;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// AbstractService implementation
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AbstractService : IService
    {
        /// <summary>
        /// Initialize event
        /// </summary>
        public event EventHandler Initialize;

        /// <summary>
        /// Unload event
        /// </summary>
        public event EventHandler Unload;

        /// <summary>
        /// Service Helper property
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Initialize method
        /// </summary>
        public virtual void InitializeService()
        {
            // Raising goes through the virtual OnInitialize, so a subclass can hook in there or
            // override this method.
            OnInitialize(EventArgs.Empty);
        }

        /// <summary>
        /// Unload method
        /// </summary>
        public virtual void UnloadService()
        {
            // The Unload event is raised the same way as Initialize, through the virtual OnUnload.
            OnUnload(EventArgs.Empty);
        }

        /// <summary>
        /// OnInitialize method
        /// </summary>
        /// <param name="e"><see cref="EventArgs"/></param>
        protected virtual void OnInitialize(EventArgs e)
        {
            // Invoking an event that has no subscribers would throw NullReferenceException.
            if (Initialize is not null)
            {
                Initialize(this, e);
            }
        }

        /// <summary>
        /// OnUnload method
        /// </summary>
        /// <param name="e"><see cref="EventArgs"/></param>
        protected virtual void OnUnload(EventArgs e)
        {
            if (Unload is not null)
            {
                Unload(this, e);
            }
        }

        /// <summary>
        /// Dispose unmanaged resources
        /// </summary>
        public virtual void Dispose()
        {
            // Clearing the events drops references to subscribers, so after Dispose neither event
            // reaches any handler.
            Initialize = null;
            Unload = null;
            GetServiceHelper = null;
        }
    }
}
