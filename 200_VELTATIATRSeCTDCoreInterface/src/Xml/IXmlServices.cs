using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface IXmlServices
    {
    }
}
