/*
 * Maps integer log levels to names and back. The six levels are instance fields numbered 0 (Fatal)
 * through 5 (Success), so the mapping needs a LogLevel instance.
 */
using System;

namespace VELTATIA.TRS.Common.Logging.LogEntry
{
    public class LogLevel
    {
        public readonly int Fatal = 0;
        public readonly int Error = 1;
        public readonly int Warn = 2;
        public readonly int Info = 3;
        public readonly int Debug = 4;
        public readonly int Success = 5;

        public LogLevel()
        {

        }

        /// <summary>
        /// Compares the value against the fields in order. Only 0 through 4 have names, so Success
        /// (5) or any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual string ToString(int level)
        {
            if (level == Fatal)
            {
                return "Fatal";
            }
            else if (level == Error)
            {
                return "Error";
            }
            else if (level == Warn)
            {
                return "Warn";
            }
            else if (level == Info)
            {
                return "Info";
            }
            else if (level == Debug)
            {
                return "Debug";
            }

            throw new ArgumentOutOfRangeException("level", level, "Can't find the value from registry");
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Fatal" returns 0, while "fatal" or "Success"
        /// throws.
        /// </summary>
        public virtual int FromString(string level)
        {
            if (level == "Fatal")
            {
                return Fatal;
            }
            else if (level == "Error")
            {
                return Error;
            }
            else if (level == "Warn")
            {
                return Warn;
            }
            else if (level == "Info")
            {
                return Info;
            }
            else if (level == "Debug")
            {
                return Debug;
            }

            throw new ArgumentOutOfRangeException("level", level, "Can't find the value name from registry");
        }
    }
}
