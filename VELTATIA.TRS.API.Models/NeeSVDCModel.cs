/*
 * Holds one tree node with its child nodes, flags, name, depth level and an optional DmsFile.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Models
{
    public class NeeSVDCModel
    {
        /// <summary>
        /// Starts empty rather than null, so children can be added at once.
        /// </summary>
        public List<NeeSVDCModel> children = new List<NeeSVDCModel>();
        /// <summary>
        /// Each new instance gets a fresh GUID string unless it is set afterwards.
        /// </summary>
        public string UID { get; set; } = Guid.NewGuid().ToString();
        public bool Visible { get; set; } = true;
        public string ObjectId { get; set; }
        public bool Checked { get; set; }
        public bool Parent { get; set; }
        public bool IsFolder { get; set; }
        public DmsFile DmsFile { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public bool IsCompound { get; set; }
    }
}
