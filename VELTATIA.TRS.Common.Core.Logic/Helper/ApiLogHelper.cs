/*
 * Builds error messages that carry a random hexadecimal id, logs the exception under that message,
 * and returns the same message so the caller can show generic text while the details stay in the
 * server log.
 */
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections;
using System.Reflection;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class ApiLogHelper
    {
        /// <summary>
        /// Holds every id this instance has returned. Ids are unique only within one ApiLogHelper,
        /// and the list keeps growing for its lifetime.
        /// </summary>
        private readonly ArrayList _usedIdentifiers;

        public ApiLogHelper()
        {
            _usedIdentifiers = new ArrayList();
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string HandleMessageException(Exception exception = null)
        {
            string errorId = GetNewErrorId();
            string errorMessage = "[TRS-" + errorId + "] An exception occurred. Please check the server log for details.";
            Log.Error(errorMessage, exception);
            return errorMessage;
        }

        public string GetNewErrorId()
        {
            while (true)
            {
                // The "X" format gives uppercase hexadecimal, so 255 becomes "FF". A draw already
                // in the list is drawn again until a new one comes up.
                string str = RandomHelper.GetRandomNumber(0, int.MaxValue).ToString("X");
                if (_usedIdentifiers.Contains(str))
                    continue;
                _usedIdentifiers.Add(str);
                return str;
            }
        }
    }
}
