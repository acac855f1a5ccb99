using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using VELTATIA.DRALEVO.Common.Core.Interface;
using VELTATIA.DRALEVO.Common.Core.Logic;
using VELTATIA.DRALEVO.Common.Data.Interface;
using VELTATIA.DRALEVO.Common.Data.Interface.Enums;
using VELTATIA.DRALEVO.Common.ELNEREN.Base.Interface;
using VELTATIA.DRALEVO.Common.Logging.Timer;
using VELTATIA.DRALEVO.Common.Security.Interface;
using VELTATIA.DRALEVO.Common.Utility.Helper;
using VELTATIA.DRALEVO.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IDocViewDocument
    {
        IList<string> Messages { get; set; }
        DmsFile DmsFile { get; set; }
        VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult GetDocument(VELTATIA.DRALEVO.Common.Core.Interface.ILeafObject leaf, ref string sTarget);
        string GetCompiledPath(ILeafObject leaf);
    }
}
