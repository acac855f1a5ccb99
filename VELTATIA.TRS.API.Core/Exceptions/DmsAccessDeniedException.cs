/*
 * Exception recording the driver, volume and location of a denied DMS access; no message is
 * passed, so the base default applies.
 */
using System;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class DmsAccessDeniedException : Exception
    {
        public DmsAccessDeniedException(string driver, string volume, string location)
        {
            Driver = driver;
            Volume = volume;
            Location = location;
        }

        public string Driver { get; private set; }
        public string Volume { get; private set; }
        public string Location { get; private set; }
    }
}
