using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface.Enums
{
    public enum StatisticOptions
    {
    }
}
