/*
 * Exception recording the driver and volume that could not be found; no message is passed, so the
 * base default applies.
 */
using System;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class VolumeNotFoundException : Exception
    {
        public VolumeNotFoundException(string driver, string volume)
        {
            Driver = driver;
            Volume = volume;
        }

        public string Driver { get; private set; }
        public string Volume { get; private set; }
    }
}
