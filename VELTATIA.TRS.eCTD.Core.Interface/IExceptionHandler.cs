/*
 * Declares handlers that receive an exception for a subject during compile, clone or archive work,
 * the same three areas that IEventLog covers with exception overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IExceptionHandler
    {
        void CompileError(VELTATIA.TRS.Common.Data.Interface.IIdObject subject, Exception exception);
        void CloneError(VELTATIA.TRS.Common.Data.Interface.IIdObject subject, Exception exception);
        void ArchiveError(VELTATIA.TRS.Common.Data.Interface.IIdObject subject, Exception exception);
    }
}
