/*
 * Declares one check, IsCompatible, which compares this property set with another of the same
 * interface and answers with a bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using IProperties = VELTATIA.TRS.eCTD.Core.Interface.Agents.IProperties;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    public interface IProperties
    {
        bool IsCompatible(IProperties properties);
    }
}
