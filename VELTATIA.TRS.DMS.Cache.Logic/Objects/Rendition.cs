namespace VELTATIA.TRS.DMS.Cache.Logic.Objects
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class Rendition : DmsObject
    {
        /// <summary>
        /// rendition type
        /// </summary>
        [XmlAttribute("type")]
        public string Name { get; set; }
        /// <summary>
        /// file's local path
        /// </summary>
        public string LocalCachePath { get; set; }
        /// <summary>
        /// file's lastaccesstime
        /// </summary>
        public DateTime LastAccessTime { get; set; }
        /// <summary>
        /// file's size
        /// </summary>
        public long FileSize { get; set; }
        /// <summary>
        /// other info for custom
        /// </summary>
        public string Custom { get; set; }
        /// <summary>
        /// file's fileid 
        /// </summary>
        public long RenditionID { get; set; }
        public FileInfo FileInfo { get; set; } = new FileInfo();
        /// <summary>
        /// file's all leafs
        /// </summary>
        public List<long> LeafID { get; set; } = new List<long>();

        public Rendition()
        {
        }

        public Rendition(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Leaf of the walk: fills the last two fields and adds a clone, because the same record
        /// object is reused and overwritten for every rendition.
        /// </summary>
        public void Traverse(ArrayList list, SweepFileInfo sweepFileInfo)
        {
            sweepFileInfo.ContentType = Name;
            sweepFileInfo.LastAccessTime = LastAccessTime;
            // Without the clone every list entry would point at one record and all would show the
            // last rendition visited.
            list.Add(sweepFileInfo.Clone());
        }

    }
}
