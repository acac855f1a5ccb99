/*
 * Locates a folder by document store type, file id, reference path and volume.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
	public interface IFolder
	{
        DMSType DMS { get; set; }

        string FileID { get; set; }

        string ReferencePath { get; set; }

        string Volume { get; set; }
	}
}
