/*
 * Pairs an info-type string with an IXmlElement; both are read-only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    public interface IProperty
    {
        string InfoType { get; }
        IXmlElement XmlElement { get; }
    }
}
