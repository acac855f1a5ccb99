using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;


namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// Contains Constants with the Names oo the available LMProducts
    /// </summary>
    public class LMProduct
    {
        /// <summary>
        /// These are compared as exact strings, so keep the casing: Viewer is mixed case and the
        /// others are upper case.
        /// </summary>
        public const string eCTDXPress = "ECTDXPRESS";
        public const string VELVOVOPublisher = "ISIPUBLISHER";
        public const string VLM = "VLM";
        public const string Viewer = "Viewer";
    }
}
