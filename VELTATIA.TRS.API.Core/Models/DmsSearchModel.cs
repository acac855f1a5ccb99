/*
 * Search request naming the DMS, the volume and the document type, with a display mode, a return
 * preference and a list of property conditions.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsSearchModel
    {
        public string ReturnPref { get; set; }

        public string DmsName { get; set; }

        public string VolumeName { get; set; }

        public string DocumentTypeName { get; set; }

        public DmsDisplayMode DisplayMode { get; set; }

        public List<DmsPropertyModel> Properties { get; set; }
    }
}
