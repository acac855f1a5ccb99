/*
 * Region-specific import application that adds nothing of its own; its constructor hands the XML
 * submission straight to the shared import application.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Imports;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class ImportApplication : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Imports.ImportApplication
    {
        public ImportApplication(IXmlSubmission xmlSubmission) : base(xmlSubmission)
        {
        }
    }
}
