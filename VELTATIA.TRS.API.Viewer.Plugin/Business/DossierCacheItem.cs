/*
 * Holds an EctdApplication dossier together with the date it was cached.
 */
using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    internal class DossierCacheItem
    {
        public DateTime CacheDate { get; set; }

        public VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication Dossier { get; set; }
    }
}
