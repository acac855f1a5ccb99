/*
 * Describes a DMS folder or item by type, native ID, path, name, driver and volume, with a draft
 * flag; KeyPressState defaults to -1 as in FileInforModel.
 */
using System;
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class FolderInforModel
    {
        public string Type { get; set; }

        public string NativeObjectID { get; set; }

        public string FullPath { get; set; }

        public string Name { get; set; }

        public string Driver { get; set; }

        public string Volume { get; set; }

        public string ContentType { get; set; }

        public bool IsDraft { get; set; }

        public int KeyPressState { get; set; } = -1;
    }
}
