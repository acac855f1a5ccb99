/*
 * Exception recording the driver and volume of a DMS that was not authenticated; it carries no
 * custom message.
 */
using System;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class DmsUnauthenticatedException : Exception
    {
        public DmsUnauthenticatedException(string driver, string volume)
        {
            Driver = driver;
            Volume = volume;
        }

        public string Driver { get; private set; }
        public string Volume { get; private set; }
    }
}
