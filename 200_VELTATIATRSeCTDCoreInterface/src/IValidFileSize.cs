using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.DRALEVO.Common.Configuration.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IValidFileSize
    {
        string ErrorLevel { get; set; }
    }
}
