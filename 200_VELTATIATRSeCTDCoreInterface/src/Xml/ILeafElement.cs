using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Model;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface ILeafElement
    {
    }
}
