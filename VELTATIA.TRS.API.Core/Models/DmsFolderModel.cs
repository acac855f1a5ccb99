/*
 * Describes one DMS folder: its name and path, its object, initial and parent ids, its native
 * type, and its volume and driver.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsFolderModel
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        public string ObjectID { get; set; }

        public string InitialID { get; set; }

        public string ParentObjectId { get; set; }

        /// <summary>
        /// Unlike DmsFileModel, these timestamps are not nullable and read DateTime.MinValue when
        /// unset.
        /// </summary>
        public DateTime CreationTime { get; set; }

        public DateTime LastWriteTime { get; set; }

        public string NativeType { get; set; }

        public string Volume { get; set; }

        public string Driver { get; set; }
    }
}
