/*
 * Keeps one process-wide list of submission errors in MemoryCache.Default under a single key, and
 * all access goes through one lock. The first add creates the list with an absolute expiry one
 * hour ahead. Later adds change that same list in place, so they don't extend the expiry. Readers
 * get a copy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using VELTATIA.TRS.Viewer.Entity.Job;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    public static class TortenexSubmissionErrorCache
    {
        public readonly static string CachingSubmissionError = "CachingSubmissionError";

        private static readonly object SyncRoot = new object();

        public static void AddSubmissionError(string appName, string indexObjId)
        {
            lock (SyncRoot)
            {
            var errors = MemoryCache.Default[CachingSubmissionError] as List<SubmissionError>;
            // Checking and then setting the cache, and changing the list in place, happen under
            // one lock.
            if (errors == null)
            {
                var policy = new CacheItemPolicy();
                policy.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);
                var synchronizationItemErrors = new List<SubmissionError>()
                {
                    new SubmissionError(){ AppName = appName, IndexId = indexObjId  }
                };
                MemoryCache.Default.Set(CachingSubmissionError, synchronizationItemErrors, policy);
            }
            else
            {
                // Duplicates are detected by IndexId alone, ignoring case, so a repeat that
                // carries a different appName is dropped.
                if (errors.Any(s => string.Compare(s.IndexId, indexObjId, true) == 0)) return;
                errors.Add(new SubmissionError() { AppName = appName, IndexId = indexObjId });
            }
            }
        }


        public static List<SubmissionError> GetSubmissionErrors()
        {
            lock (SyncRoot)
            {
            var errors = MemoryCache.Default[CachingSubmissionError] as List<SubmissionError>;
            if (errors == null)
                errors = new List<SubmissionError>();

            // Returning a copy keeps callers from reading or changing the cached list outside the
            // lock.
            return new List<SubmissionError>(errors);
            }
        }
    }
}
