using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    /// <summary>
    /// Immutable summary of one registered package, built by RegisterAllIchDTD after its container
    /// is set up.
    /// </summary>
    public class IchDTDInfo : IIchDTDInfo
    {
        /// <summary>
        /// The full qualified name of the package type.
        /// </summary>
        public string FullName { get; private set; }
        /// <summary>
        /// The ICH DTD version "3.2.2".
        /// </summary>
        public string IchDTDVersion { get; private set; }
        /// <summary>
        /// True only when the package's own config file sets the OutdatedDTD app setting to a value
        /// bool.TryParse reads as true.
        /// </summary>
        public bool IsOutDateDtd { get; private set; }

        public IchDTDInfo(string fullName, string ichDtdVersion, bool isOutDateDtd)
        {
            FullName = fullName;
            IchDTDVersion = ichDtdVersion;
            IsOutDateDtd = isOutDateDtd;
        }
    }
}
