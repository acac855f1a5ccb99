/*
 * Holds a DMS name, a list of object ids, volume names, an untyped item list and search
 * properties.
 */
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsSearchObjectIdModel
    {
        /// <summary>
        /// Sets every property except SearchProperties to empty, so only SearchProperties can be
        /// null on a new instance.
        /// </summary>
        public DmsSearchObjectIdModel()
        {
            Dms = string.Empty;
            ObjectIds = new List<ObjectIdModel>();
            VolumeList = new List<string>();
            Items = new ArrayList();
        }

        public string Dms { get; set; }
        public List<ObjectIdModel> ObjectIds { get; set; }
        public List<string> VolumeList { get; set; }
        public ArrayList Items { get; set; }
        public DmsSearchModel SearchProperties { get; set; }
    }
}
