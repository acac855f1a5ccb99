/*
 * Parameterless exception that carries only the default message supplied by Exception.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Exceptions
{
    public class RegionalNotFoundException : Exception
    {
        public RegionalNotFoundException()
        {

        }
    }
}
