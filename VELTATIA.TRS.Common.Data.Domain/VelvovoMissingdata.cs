/*
 * Records a node name and file name against an optional Subpubkey; every field but Datakey may be
 * null.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class VelvovoMissingdata
    {
        public long Datakey { get; set; }
        public long? Subpubkey { get; set; } // subpubkey
        public string Nodename { get; set; } // nodename (length: 255)
        public string Filename { get; set; } // filename (length: 255)
        public int? Missingdatakey { get; set; } // missingdatakey
    }
}
