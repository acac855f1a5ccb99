/*
 * Declares a disposable service lifecycle with initialize and unload calls and matching events.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IService : IDisposable
    {
        void InitializeService();
        void UnloadService();

        event EventHandler Initialize;
        event EventHandler Unload;
    }
}
