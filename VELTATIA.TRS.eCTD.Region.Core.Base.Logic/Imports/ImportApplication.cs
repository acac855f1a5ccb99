/*
 * Region import of an application; it passes the XML submission straight to the core
 * ImportApplication.
 */
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Imports
{
    public class ImportApplication : eCTD.Core.Base.Import.ImportApplication
    {
        public ImportApplication(IXmlSubmission xmlSubmission) : base(xmlSubmission)
        {
        }
    }
}
