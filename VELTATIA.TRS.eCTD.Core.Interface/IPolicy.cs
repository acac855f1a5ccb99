/*
 * Declares IPolicy, an interface with no members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IPolicy
    {
    }
}
