/*
 * One row of a DMS list view, used for files, folders and tables alike. It holds the location
 * (driver, volume, paths), the identity (native, global, global version and initial ids), display
 * data, version state and a free-form attribute map.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsListViewItemModel
    {
        public string Driver { get; set; }

        public string Volume { get; set; }

        public string NativeObjectID { get; set; }

        public string GlobalID { get; set; }

        public string GlobalVersionID { get; set; }

        public string InitialID { get; set; }

        public string FullPath { get; set; }

        public string Version { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string ContentType { get; set; }

        public string DosExtension { get; set; }

        public DateTime? LastWriteTime { get; set; }

        /// <summary>
        /// Size is a double here, while DmsFileModel holds it as a long.
        /// </summary>
        public double Size { get; set; }

        public string DocumentType { get; set; }

        public bool IsFolder { get; set; }

        public bool IsVirtualDocument { get; set; }

        public string Status { get; set; }

        public string LocalFilePath { get; set; }

        public string ReferencePath { get; set; }

        public bool IsTable { get; set; }

        /// <summary>
        /// Attributes, Versions and ContentTypes have no initializer, so they stay null until
        /// assigned and callers must check for null before using them.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }

        public string DestinationCachedPath { get; set; }

        public string Extension { get; set; }

        public bool IsLatest { get; set; }
        public bool IsCurrent { get; set; }
        public IList<string> Versions { get; set; }
        public IList<string> ContentTypes { get; set; }
        public bool HasContent { get; set; }
        public int Level { get; set; }
        public bool IsSplitDocument { get;  set; }
        public long Order { get;  set; }
    }
}
