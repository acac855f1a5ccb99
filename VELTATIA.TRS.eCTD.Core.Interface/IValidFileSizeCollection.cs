/*
 * Exposes only a Count method for a collection of valid file sizes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IValidFileSizeCollection
    {
        int Count();
    }
}
