/*
 * Describes a replace on one node attribute: the ReplaceOptions mode, the text to find, the
 * replacement value and the node key.
 */
using VELTATIA.TRS.Pub.Framework.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ReplaceNodeAttributeModel
    {
        public ReplaceOptions ReplaceOption { get; set; }
        public string findWhatString { get; set; }
        public string Value { get; set; }
        public long NodeKey { get; set; }
    }
}
