/*
 * Declares one value pair: a VELVOVO value and its DMS value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IAttributeValueMapping
    {
        string VelvovoValue { get; }
        string DmsValue { get; }
    }
}
