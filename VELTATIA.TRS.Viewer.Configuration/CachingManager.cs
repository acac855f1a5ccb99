using System;
using System.Collections.Concurrent;
using VELTATIA.TRS.Viewer.Configuration;


namespace VELTATIA.TRS.Viewer.Cache
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    /// <summary>
    /// The dossiers read in this process, by key. An entry asked for with repository
    /// synchronisation counts only while it is younger than the repository refresh time; a file
    /// copied into a dossier's cache drops the dossier, so it is read again.
    /// </summary>
    public sealed class CachingManager
    {
        public sealed class CachedDossier
        {
            internal CachedDossier(Dossier handle)
            {
                Handle = handle;
                CachedAt = DateTime.UtcNow;
            }

            public Dossier Handle { get; }

            public DateTime CachedAt { get; }
        }

        private static readonly Lazy<CachingManager> _instance = new Lazy<CachingManager>(() => new CachingManager());
        private readonly ConcurrentDictionary<long, CachedDossier> _dossiers = new ConcurrentDictionary<long, CachedDossier>();

        private CachingManager()
        {
        }

        public static CachingManager Instance => _instance.Value;

        public bool IsDossierCached(long dossierKey, bool doesSynchronizeRepository)
        {
            if (!_dossiers.TryGetValue(dossierKey, out var cached))
            {
                return false;
            }
            return !doesSynchronizeRepository || DateTime.UtcNow - cached.CachedAt < TimeSpan.FromMinutes(ViewerAppSettings.GetRefreshRepoTime());
        }

        public CachedDossier GetCachedDossier(long dossierKey)
        {
            return _dossiers.TryGetValue(dossierKey, out var cached) ? cached : null;
        }

        public void CacheDossier(Dossier dossier)
        {
            if (dossier != null)
            {
                _dossiers[dossier.DossierKey] = new CachedDossier(dossier);
            }
        }

        public void AddFile(long dossierKey)
        {
            _dossiers.TryRemove(dossierKey, out _);
        }
    }
}
