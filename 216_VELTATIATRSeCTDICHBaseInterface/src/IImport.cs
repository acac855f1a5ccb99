using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Registry;
using VELTATIA.TRS.Common.Utility;
using VELTATIA.TRS.Common.Utility.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Validation.Domain;
using VELTATIA.TRS.eCTD.Core.Base.Manager.R0XX;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface IImport
    {
        string FormatTitle(string title, int maxLength);
        string SetModifiedFileAttribute(bool isValidation, string sequenceNumber, string modifiedFileId, Boolean isRegional);
        VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument RegionalXmlDocument { get; }
        string TypeICH { get; set; }
    }
}
