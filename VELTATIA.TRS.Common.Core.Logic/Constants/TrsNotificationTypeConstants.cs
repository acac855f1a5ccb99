/*
 * Maps the display names of three notification message types to their integer codes in one shared
 * static dictionary.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Logic.Constants
{
    public class TrsNotificationTypeConstants
    {
        public TrsNotificationTypeConstants()
        { }

        public static readonly Dictionary<string, int> MESSAGETYPES = new Dictionary<string, int>()
        {
            { "Job Status", 1 },
            { "System Alert", 2 },
            { "My Review", 3 }
        };
    }
}
