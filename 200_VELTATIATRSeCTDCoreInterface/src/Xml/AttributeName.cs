using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public enum AttributeName
    {
    }
}
