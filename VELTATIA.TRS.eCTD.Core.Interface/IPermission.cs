/*
 * Wraps a privileges handle with a type name; GetFullPermission hands back another IPermission of
 * the same contract.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IPermission
    {
        IPermission GetFullPermission();
        string Type { get; }
        IPrivileges Handle { get; }
    }
}
