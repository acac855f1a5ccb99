/*
 * Exception that records the identifier of an item that was not found.
 */
using System;


namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class BaseItemNotFoundException : Exception
    {
        public BaseItemNotFoundException(string initialID)
        {
            InitialID = initialID;
        }

        public string InitialID { get; private set; }

        public string Name
        {
            // For "a\b\c.txt" this returns "c.txt"; with no backslash LastIndexOf gives -1, so the
            // whole ID comes back.
            get { return InitialID.Substring(InitialID.LastIndexOf("\\") + 1); }
        }

    }
}
