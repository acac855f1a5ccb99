using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ILogLevelCollection
    {
        ErrorType SelectSingleLevel(string resource);
    }
}
