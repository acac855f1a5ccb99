/*
 * Exception for audit trail errors; it only hands its message to BaseException.
 */
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using System;

namespace VELTATIA.TRS.Viewer.AuditTrail.Entity.Exceptions
{
    public class AuditTrailException : BaseException
    {
        public AuditTrailException(String errorMessage)
            : base(errorMessage)
        {

        }
    }
}
