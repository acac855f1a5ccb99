/*
 * Disposable factory with a settable EndPointName whose Create returns an IDmsDriverService.
 */
using System;
using VELTATIA.TRS.WCF.DMS.Contract;

namespace VELTATIA.TRS.WCF.DMS.Interface
{
    public interface IDmsRepositoryFactory : IDisposable
    {
        string EndPointName { get; set; }
        IDmsDriverService Create();
    }
}
