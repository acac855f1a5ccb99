using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Printer job settings that are saved to XML and read back from it.
    /// </summary>
    public interface IPrinterOptions
    {
        /// <summary>
        /// Paper weights are kept as strings, not as numbers.
        /// </summary>
        string CoverWeight { get; set; }
        
        /// <summary>
        /// When true, sheets are drilled using HoleType.
        /// </summary>
        bool Drilled { get; set; }

        string HoleType { get; set; }
        
        /// <summary>
        /// JDF schema named in the generated printer options.
        /// </summary>
        string JdfSchema { get; set; }
        
        string PublicationWeight { get; set; }
        
        string SlipWeight { get; set; }
        
        /// <summary>
        /// Color of the printed numbers on the tab labels that comes with the publication.
        /// Each section sheet will be divided into 9 tabs labeled with numbers one through nine.
        /// </summary>
        string TabColor { get; set; }
        
        /// <summary>
        /// Specifies the cutting area of the labels.  FullCut Full square with small cutouts on top and bottom.
        /// Footprint Thin strip with Large cutouts on top and bottom.
        /// </summary>
        string TabCut { get; set; }

        /// <summary>
        /// Tab stock weight and width, kept as strings.
        /// </summary>
        string TabWeight { get; set; }
        
        string TabWidth { get; set; }

        /// <summary>
        /// When true, printing goes through the agent.
        /// </summary>
        bool UseAgent { get; set; }

        /// <summary>
        /// The desired external DTD location to associate with the xpif.xml file. 
        /// </summary>
        string XPIFDTD { get; set; }
        
        /// <summary>
        /// XRXVersion
        /// </summary>
        string XRXVersion { get; set; }

        /// <summary>
        /// Gets the Xml representing the printing options
        /// </summary>
        string GetOptionsXml();

        /// <summary>
        /// Initializes the printing options with the information from the strOptionsXml
        /// </summary>
        void InitializeOptions(string strOptionsXml);
    }
}
