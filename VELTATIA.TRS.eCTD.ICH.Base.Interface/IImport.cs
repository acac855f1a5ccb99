/*
 * ICH import contract. On top of the core import it adds length-limited title formatting, a step
 * that produces the modified-file attribute value, access to the regional XML document, and a
 * settable ICH type.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface IImport : VELTATIA.TRS.eCTD.Core.Interface.Import.IImport
    {
        /// <summary>
        /// The caller passes the length limit, so the same formatter serves fields with different
        /// maximums.
        /// </summary>
        string FormatTitle(string title, int maxLength);
        /// <summary>
        /// Returns the attribute value as a string; the flags select validation and regional
        /// handling, and the sequence number and file id are its inputs.
        /// </summary>
        string SetModifiedFileAttribute(bool isValidation, string sequenceNumber, string modifiedFileId, bool isRegional);
        VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument RegionalXmlDocument { get; }
        string TypeICH { get; set; }
    }
}
