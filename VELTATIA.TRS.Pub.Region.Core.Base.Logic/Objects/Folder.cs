/*
 * Plain IFolder data holder: DMS type, file ID, reference path and volume are set by callers; the
 * constructor does nothing.
 */
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects
{
    public class Folder : IFolder
    {
        public Folder()
        {

        }

        public DMSType DMS { get; set; }
        public string FileID { get; set; }
        public string ReferencePath { get; set; }
        public string Volume { get; set; }
    }
}
