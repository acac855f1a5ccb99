// Stand-in (with FileSystemDmsRepository) for the "File System" DMS driver package: the factory
// through which DmsBaseRepository creates its driver channel, the in-process FileSystemDmsService.
using VELTATIA.TRS.WCF.DMS.Repository.Base;

namespace VELTATIA.TRS.WCF.DMS.Implementation.FileSystem
{
    public class FileSystemDmsRepositoryFactory : DmsRepositoryFactory
    {
        public override string EndPointName { get; set; }
    }
}
