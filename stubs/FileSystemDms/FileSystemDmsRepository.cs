// Stand-in for the repository half of the "File System" DMS driver package, which is not in this
// commit: the driver repository that DmsMetaRepository resolves for the "File System" endpoints.
// It is exported to MEF like every driver (DriverCollection imports IDmsRepository exports) and
// registers the in-process FileSystemDmsService as its driver channel. The volumes live below the
// folder named by the app setting "File System DMS Root" (default: the "dms" folder beside the
// program).
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using Unity;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Repository.Base;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.WCF.DMS.Implementation.FileSystem
{
    [Export(typeof(IDmsRepository))]
    [ExportMetadata("DriverName", FileSystemDmsStore.DriverName)]
    [ExportMetadata("DriverType", "Default")]
    [ExportMetadata("SortOrder", 0)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FileSystemDmsRepository : DmsBaseRepository<FileSystemDmsRepositoryFactory>
    {
        public const string RootSetting = "File System DMS Root";

        /// <summary>The folder of the volumes: the setting's, else the "dms" folder beside the program.</summary>
        public static string Root
        {
            get
            {
                var root = ConfigurationManager.AppSettings[RootSetting];
                return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "dms") : root;
            }
        }

        public override string DriverName => FileSystemDmsStore.DriverName;

        public override void FluentUnityRegistration(IUnityContainer container)
        {
            var store = new FileSystemDmsStore(Root);
            container.RegisterFactory<IDmsDriverService>(c => FileSystemDmsService.Create(store));
        }

        public override string VolumeGetNameFromUrl(string txtUrl)
        {
            return (txtUrl ?? string.Empty).TrimStart('\\').Split('\\')[0];
        }

        // The driver service searches its volumes (FileSystemDmsStore.VolumeSearch).
        public override bool GetCanSupportSearch()
        {
            return true;
        }

        public override string GetDmsTimeZone()
        {
            return TimeZoneInfo.Local.Id;
        }
    }
}
