/*
 * Tests DmsCacheManager against RecordingCache, which returns the paths it is given and records
 * what the manager asks of it. A lookup only reaches the cache when IsAvailable accepts the file's
 * size. Storing registers an entry and then copies or moves the local file into the path that
 * Register returns. When a cached path is passed in, storing copies that path back to the local
 * one instead. Each test gets its own temp folder with cache and work subfolders, and the
 * DriverCollection tests check find-or-create lookups by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.DMS.Cache.Interface;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.DMS.Cache.Logic.ObjectCollections;
using VELTATIA.TRS.WCF.DMS.Domain;
using Xunit;

namespace Backend.Tests.Dms
{
    public class DmsCacheTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so the GUID gives every test its own folder
        /// even when tests run in parallel.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dms-cache-" + Guid.NewGuid());

        public DmsCacheTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "cache"));
            Directory.CreateDirectory(Path.Combine(_folder, "work"));
        }

        public void Dispose()
        {
            // The recursive delete also clears whatever files the tests left in the cache and work
            // subfolders.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void LookupAsksTheCacheOnlyWhenTheFileFitsIt()
        {
            var file = new DmsFile { Name = "a.pdf", Size = 10 };
            var cache = new RecordingCache { Available = false, CachedPath = "cached.pdf" };
            var manager = Manager(cache);

            // IsAvailable answers false, so GetData returns null and allowed is false, yet
            // AskedSize shows the manager still passed the file's Size of 10.
            Assert.Null(manager.GetData(file, "pdf", out var allowed));
            Assert.False(allowed);
            Assert.Equal(10, cache.AskedSize);

            cache.Available = true;
            Assert.Equal("cached.pdf", manager.GetData(file, "pdf", out allowed));
            Assert.True(allowed);

            // Manager(null) makes CreateDmsCacheInstance return null; with no cache, GetData gives
            // null and allowed is false.
            Assert.Null(Manager(null).GetData(file, "pdf", out allowed));
            Assert.False(allowed);
        }

        [Fact]
        public void StoringRegistersTheChecksumAndCopiesOrMovesTheFile()
        {
            var file = new DmsFile { Name = "a.pdf" };
            var local = Path.Combine(_folder, "work", "a.pdf");
            File.WriteAllText(local, "abc");
            var cache = new RecordingCache { RegisterPath = Path.Combine(_folder, "cache", "entry.pdf") };
            var manager = Manager(cache);

            // With the boolean argument false nothing is registered, so the checksum delegate
            // never runs and Checksum stays null.
            manager.SetData(file, "pdf", false, local, null);
            Assert.Null(cache.Checksum);

            // Another folder: the local file stays where it is and a copy goes into the cache.
            manager.SetData(file, "pdf", true, local, null);
            // Register invoked the delegate, which hashed the local file's content; the value is
            // the digest DmsMD5Tests expects for abc.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", cache.Checksum);
            Assert.True(File.Exists(local));
            Assert.Equal("abc", File.ReadAllText(cache.RegisterPath));

            // The cache's own folder: the file is moved, not copied.
            cache.RegisterPath = Path.Combine(_folder, "work", "entry.pdf");
            // An empty cached path is handled like null here: the file still goes through Register
            // and is moved to the returned path.
            manager.SetData(file, "pdf", true, local, string.Empty);
            Assert.False(File.Exists(local));
            Assert.True(File.Exists(cache.RegisterPath));
        }

        [Fact]
        public void AHitIsCopiedBackToTheRequestedPath()
        {
            var cached = Path.Combine(_folder, "cache", "entry.pdf");
            File.WriteAllText(cached, "abc");
            var local = Path.Combine(_folder, "work", "a.pdf");
            var cache = new RecordingCache();

            // An existing cached path is copied to the local path without calling Register, which
            // is why Checksum stays null.
            Manager(cache).SetData(new DmsFile(), "pdf", true, local, cached);

            Assert.Null(cache.Checksum);
            Assert.Equal("abc", File.ReadAllText(local));
        }

        [Fact]
        public void CollectionsFindByNameAndSelectCreatesTheMissingLevel()
        {
            // Search never creates anything, while Select creates an entry on first use and
            // returns that same instance afterwards; each driver's Volumes collection behaves the
            // same way.
            var drivers = new DriverCollection();
            Assert.Null(drivers.Search("File System"));

            var driver = drivers.Select("File System");
            Assert.Same(driver, drivers.Select("File System"));
            Assert.Same(driver, drivers.Search("File System"));
            Assert.Null(driver.Volumes.Search("Volume"));
            Assert.Equal("Volume", driver.Volumes.Select("Volume").Name);

            // Removing the only driver by name leaves the collection empty.
            drivers.Remove("File System");
            Assert.Empty(drivers);
        }

        /// <summary>
        /// The factory is assigned before Initialize is called, and passing null is how the
        /// no-cache case is built.
        /// </summary>
        private static DmsCacheManager Manager(IDmsCache cache)
        {
            var manager = new DmsCacheManager { CreateDmsCacheInstance = () => cache };
            manager.Initialize();
            return manager;
        }

        /// <summary>
        /// Checksum stays null until Register runs, so the tests can tell whether the manager
        /// registered an entry at all.
        /// </summary>
        private class RecordingCache : IDmsCache
        {
            public bool Available { get; set; } = true;
            public string CachedPath { get; set; }
            public string RegisterPath { get; set; }
            public long AskedSize { get; private set; }
            public string Checksum { get; private set; }

            public bool IsAvailable(long size)
            {
                AskedSize = size;
                return Available;
            }

            public string GetCachePath(DmsFile serverFile, string contentType) => CachedPath;

            public string Register(DmsFile serverLocationInfo, string contentType, Func<string> getChecksum)
            {
                // Running the delegate here is the only way the manager's checksum becomes visible
                // to the tests.
                Checksum = getChecksum();
                return RegisterPath;
            }
        }
    }
}
