/*
 * DmsSessionCacheManager disposes instances of this type when their cache entries are removed.
 */
using System;

namespace VELTATIA.TRS.WCF.DMS.Utilities
{
    public abstract class SessionObject:IDisposable
    {
        public abstract void Dispose();
    }
}
