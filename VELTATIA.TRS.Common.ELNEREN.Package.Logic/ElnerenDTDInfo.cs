/*
 * An immutable record for one registered package: the full name of its type, the DTD version the
 * package reports, and whether its configuration marks the DTD as outdated.
 */
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    public class ElnerenDTDInfo: IElnerenDTDInfo
    {
        public string FullName { get; private set; }

        public string ElnerenDTDVersion { get; private set; }

        public bool IsOutDateDtd { get; private set; }

        public ElnerenDTDInfo(string fullName, string elnerenDTDVersion, bool isOutDateDtd)
        {
            FullName = fullName;
            ElnerenDTDVersion = elnerenDTDVersion;
            IsOutDateDtd = isOutDateDtd;
        }
    }
}
