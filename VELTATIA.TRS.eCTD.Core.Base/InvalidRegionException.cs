/*
 * Exception that keeps the href it was given, with a message naming that href as an invalid client
 * region; HRef returns the stored value.
 */
#region Using Directives

using System;

#endregion

namespace VELTATIA.TRS.eCTD.Core.Base
{
    internal class InvalidRegionException : Exception
    {
        private readonly string _href = null;

        internal InvalidRegionException(string href) 
            : base(string.Format("ClientRegion '{0}' invalid", href))
        {
            _href = href;
        }

        internal string HRef
        {
            get { return _href; }
        }
    }
}
