/*
 * Runs FileBaseCache on a temporary folder. The DmsServerFile it builds reaches a fake service
 * helper, whose DMS manager reports _driver and whose meta repository reports _written and
 * _serverChecksum. Because those fields are read on every call, a test can change what the server
 * reports between lookups. Store registers an entry and writes its content. The tests cover hit
 * and miss rules for each compare condition, size limits, directory removal, and eviction after a
 * clear.
 */
using System;
using System.IO;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Xunit;

namespace Backend.Tests.Dms
{
    public class FileBaseCacheTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dms-filecache-" + Guid.NewGuid());
        /// <summary>
        /// The same time serves as the server's modified time and as the file's LastWriteTime, so
        /// the metadata matches until a test changes one of them.
        /// </summary>
        private readonly DateTime _written = new DateTime(2020, 1, 2, 3, 4, 5);
        private readonly DmsFile _file;
        private readonly FileBaseCache _cache;
        /// <summary>
        /// Both fields are mutable and read by the fakes at call time.
        /// </summary>
        private string _driver = "File System";
        private string _serverChecksum = "sum";

        public FileBaseCacheTests()
        {
            Directory.CreateDirectory(_folder);
            _file = new DmsFile
            {
                DmsRepositoryName = "File System", Volume = new DmsVolume { Name = "Submissions" }, NativeObjectID = @"\0000\index.pdf",
                ContentType = "pdf", Size = 3, LastWriteTime = _written, CreationTime = _written.AddDays(-1)
            };
            // Only GetDriverName is answered. The Fake proxy turns every other member into null or
            // a default.
            var manager = Fake<IDmsManager>.Create((m, a) => m.Name == nameof(IDmsManager.GetDriverName) ? _driver : null);
            var meta = Fake<IDmsMetaRepository>.Create((m, a) => m.Name switch
            {
                nameof(IDmsMetaRepository.FileGetModifiedTime) => _written,
                nameof(IDmsMetaRepository.FileGetChecksum) => _serverChecksum,
                _ => null
            });
            // Property getters reach the proxy as methods named "get_" plus the property name.
            var helper = Fake<IServiceHelper>.Create((m, a) => m.Name switch
            {
                "get_" + nameof(IServiceHelper.DmsManager) => manager,
                nameof(IServiceHelper.GetDmsMetaRepository) => meta,
                _ => null
            });
            // The factory hook is how each DmsServerFile gets the fake helper.
            _cache = new FileBaseCache { CreateDmsServerFileWithDmsFile = f => new DmsServerFile(f) { ServiceHelper = () => helper } };
            _cache.RepositoryPath = _folder;
            // The cache limit is 1000, the boundary that IsAvailable checks.
            _cache.MaxSize = 1000;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
            // Also deletes any sibling entries whose names start with the folder's name.
            foreach (var entry in Directory.GetFileSystemEntries(Path.GetDirectoryName(_folder), Path.GetFileName(_folder) + "*"))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            }
        }

        [Fact]
        public void MetadataDecidesAHitUnlessTheChecksumIsAskedFor()
        {
            var path = Store();
            // With the condition as constructed, matching metadata is a hit. After the write time
            // moves one minute, it is a miss.
            Assert.Equal(path, _cache.GetCachePath(_file, "pdf"));

            _file.LastWriteTime = _written.AddMinutes(1);
            Assert.Null(_cache.GetCachePath(_file, "pdf"));

            _cache.CompareCondition = CompareCondition.MD5;
            // MD5 compares the registered "sum" with the server's "sum" and hits despite the
            // metadata. MetaOrMD5 hits on the checksum, while MetaAndMD5 misses on the metadata.
            Assert.Equal(path, _cache.GetCachePath(_file, "pdf"));
            _cache.CompareCondition = CompareCondition.MetaOrMD5;
            Assert.Equal(path, _cache.GetCachePath(_file, "pdf"));
            _cache.CompareCondition = CompareCondition.MetaAndMD5;
            Assert.Null(_cache.GetCachePath(_file, "pdf"));

            _file.LastWriteTime = _written;
            // With the metadata restored, MetaAndMD5 hits. It then misses once the server checksum
            // changes.
            Assert.Equal(path, _cache.GetCachePath(_file, "pdf"));
            _serverChecksum = "changed on the server";
            Assert.Null(_cache.GetCachePath(_file, "pdf"));
        }

        [Fact]
        public void UnknownEntriesAndDeletedFilesAreMisses()
        {
            // The entry misses before it is registered, for another content type, when the driver
            // name differs, and when its file is gone.
            Assert.Null(_cache.GetCachePath(_file, "pdf"));
            var path = Store();
            Assert.Null(_cache.GetCachePath(_file, "xml"));

            _driver = "Documentum";
            Assert.Null(_cache.GetCachePath(_file, "pdf"));
            _driver = "File System";

            File.Delete(path);
            Assert.Null(_cache.GetCachePath(_file, "pdf"));
        }

        [Fact]
        public void OnlyFilesThatFitAnEnabledCacheAreTaken()
        {
            // 1000 fits a limit of 1000 and 1001 does not. A disabled cache refuses even 1.
            Assert.True(_cache.IsAvailable(1000));
            Assert.False(_cache.IsAvailable(1001));
            _cache.Enabled = false;
            Assert.False(_cache.IsAvailable(1));
        }

        [Fact]
        public void OnlyAnEmptyRepositoryDirectoryIsRemoved()
        {
            var repository = Path.Combine(_folder, "repository");
            Directory.CreateDirectory(Path.Combine(repository, "sub"));
            // A subdirectory or a cache file keeps the repository directory. It is removed only
            // once it is empty.
            _cache.RemoveRepositoryDirectory(repository);
            Assert.True(Directory.Exists(repository));

            Directory.Delete(Path.Combine(repository, "sub"));
            File.WriteAllText(Path.Combine(repository, "CacheFile_1.pdf"), "abc");
            _cache.RemoveRepositoryDirectory(repository);
            Assert.True(Directory.Exists(repository));

            File.Delete(Path.Combine(repository, "CacheFile_1.pdf"));
            _cache.RemoveRepositoryDirectory(repository);
            Assert.False(Directory.Exists(repository));
        }

        // A sweep leaves the second of two entries listed; after a clear, the next sweep evicts
        // the entry registered since instead of looking up the cleared one.
        [Fact]
        public void ASweepAfterAClearEvictsWhatWasRegisteredSince()
        {
            string filler = Path.Combine(_cache.RepositoryPath, "CacheFile_filler");
            // Two 600-byte entries and a 1200-character filler together exceed the 1000 limit.
            _file.Size = 600;
            Store();
            _file.NativeObjectID = @"\0000\other.pdf";
            Store();
            File.WriteAllText(filler, new string('x', 1200));
            _cache.MaxSize = 1000;

            _cache.Clear(_cache.RepositoryPath);
            _file.NativeObjectID = @"\0000\third.pdf";
            Store();
            File.WriteAllText(filler, new string('x', 1200));
            _cache.MaxSize = 1000;

            // The entry registered after the clear is expected to have been evicted, so its lookup
            // misses.
            Assert.Null(_cache.GetCachePath(_file, "pdf"));
        }

        private string Store()
        {
            // Register returns the path where the content must be written. Its checksum delegate
            // gives "sum", which matches the server until a test changes _serverChecksum.
            var path = _cache.Register(_file, "pdf", () => "sum");
            File.WriteAllText(path, "abc");
            return path;
        }

        public class Fake<T> : DispatchProxy
        {
            private Func<MethodInfo, object[], object> _handler;

            public static T Create(Func<MethodInfo, object[], object> handler)
            {
                // T must be an interface for DispatchProxy. The proxy is cast through object to
                // reach its handler field.
                var fake = DispatchProxy.Create<T, Fake<T>>();
                ((Fake<T>)(object)fake)._handler = handler;
                return fake;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                var result = _handler(targetMethod, args);
                // A null from the handler becomes the default for a non-void value type, so
                // handlers only need to answer the members a test uses.
                return result ?? (targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null);
            }
        }
    }
}
