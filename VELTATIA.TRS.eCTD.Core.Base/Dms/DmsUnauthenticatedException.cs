/*
 * Exception for a volume of a named driver accessed without authentication, keeping both names as
 * read-only properties.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class DmsUnauthenticatedException : Exception
    {
        /// <summary>
        /// The message lists the volume before the driver, the reverse of the parameter order.
        /// </summary>
        public DmsUnauthenticatedException(
            string driverName, string volumeName) : base(
            string.Format("Unauthenticated accessing volume '{0}' of driver '{1}' exception.'",
                volumeName, driverName))
        {
            this.Driver = driverName;
            this.Volume = volumeName;
        }

        public string Driver { get; private set; }
        public string Volume { get; private set; }
    }
}
