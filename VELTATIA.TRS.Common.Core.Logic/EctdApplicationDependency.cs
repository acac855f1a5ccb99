using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The services an eCTD application works with, for it and for the publishing logic that opens
    /// eCTD applications. Lazy members build one instance on first Value access and reuse it.
    /// </summary>
    public class EctdApplicationDependency : IDisposable
    {
        [Dependency] public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency] public Lazy<IGrantedObject> GetGrantedObject { get; set; }

        public void Dispose()
        {
            // IsValueCreated avoids creating a service only to dispose it.
            if (GetGrantedObject != null && GetGrantedObject.IsValueCreated) GetGrantedObject.Value.Dispose();
            GetGrantedObject = null;
            TrsApplication = null;
        }
    }
}
