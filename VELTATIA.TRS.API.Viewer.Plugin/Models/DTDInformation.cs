/*
 * Holds three lists of region codes, which ViewerPluginPackage fills from plugin directory names
 * and registers as a container singleton; a list stays null when no matching directory was found.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class DTDInformation
    {
        public List<string> EctdRegions { get; set; }
        public List<string> Ectd4Regions { get; set; }
        public List<string> EAEURegions { get; set; }
    }
}
