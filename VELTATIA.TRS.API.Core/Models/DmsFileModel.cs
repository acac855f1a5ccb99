/*
 * Describes one DMS file: its volume, path, ids, version state, content types, labels, timestamps,
 * size and status.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsFileModel
    {
        public DmsVolumeModel Volume { get; set; }

        public bool IsCompound { get; set; }

        public string FullPath { get; set; }

        public string VersionLabel { get; set; }

        public string InitialID { get; set; }

        public bool IsCurrent { get; set; }

        public bool IsLatest { get; set; }

        public string NativeType { get; set; }

        public string NativeObjectID { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// The three collections start as empty lists, so a new model has none of them null unless
        /// a caller assigns null.
        /// </summary>
        public IList<string> Versions { get; set; } = new List<string>();

        public IList<string> ContentTypes { get; set; } = new List<string>();

        public IList<DmsLabelModel> Labels { get; set; } = new List<DmsLabelModel>();

        /// <summary>
        /// The timestamps are nullable, so an unset time stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? CreationTime { get; set; }

        public DateTime? LastWriteTime { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public bool HasContent { get; set; }

        public string DefaultRenditionContentType { get; set; }

        public bool IsDraft { get; set; }

        public string Status { get; set; }
    }
}
