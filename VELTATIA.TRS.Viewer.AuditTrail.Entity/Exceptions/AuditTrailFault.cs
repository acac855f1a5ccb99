/*
 * Serializable fault for audit trail errors, carrying a message and, through the second
 * constructor, a fault code.
 */
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.AuditTrail.Entity.Exceptions
{
    [DataContract]
    public class AuditTrailFault
    : GenericFault
    {
        public AuditTrailFault(string message) : base(message)
        {
        }

        public AuditTrailFault(string faultCode, string message)
    : base(message)
        {
            // FaultCode is assigned after the base constructor runs; the one-argument constructor
            // leaves it unset.
            this.FaultCode = faultCode;
        }
    }
}
