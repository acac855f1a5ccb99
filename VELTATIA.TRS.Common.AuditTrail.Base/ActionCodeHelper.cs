/*
 * Builds lookup tables from audit trail codes for different groups of actions, each mapping a
 * readable action name to its numeric code. Every public method walks all values of
 * AuditTrailCode, keeps those that pass its numeric range or name filter, and turns the enum name
 * into spaced text through SpaceByCase. The class holds no state, so the methods can be called in
 * any order, and each call returns a new dictionary. GetISMActionCodes also renames a few spaced
 * names through a fixed table before adding them.
 */
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
  public  class ActionCodeHelper
    {
        /// <summary>
        /// Gets all action codes
        /// </summary>
        /// <returns>Dictionary of action name as key and action code as value</returns>
        public IDictionary<string, int> GetActionCodes()
        {
            // Keys are the spaced names, so Add throws an ArgumentException if two codes produce
            // the same text.
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (int i in Enum.GetValues(typeof(AuditTrailCode)))
            {
                string textField = SpaceByCase(Enum.GetName(typeof(AuditTrailCode), i));
                result.Add(textField, i);
            }
            return result;
        }

        /// <summary>
        /// Gets ectd action codes
        /// </summary>
        /// <returns>Dictionary of action name as key and action code as value</returns>
        public IDictionary<string, int> GetEctdActionCodes()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (int i in Enum.GetValues(typeof(AuditTrailCode)))
            {
                // Codes from 6000 upward are left out.
                if (i >= 6000)
                {
                    continue;
                }
                // The second test reads as i >= 5057 && i <= 5059, so codes 5057 to 5059 inclusive
                // are also left out.
                if (i>=5057 && !(i>5059))
                {                    
                    continue;
                }
                string textField = SpaceByCase(Enum.GetName(typeof(AuditTrailCode), i));
                result.Add(textField, i);
            }
            return result;
        }

        /// <summary>
        /// Gets ism action codes
        /// </summary>
        /// <returns>Dictionary of action name as key and action code as value</returns>
        public IDictionary<string, int> GetISMActionCodes()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            // Renames applied to spaced names before they become keys; a name with no entry is
            // kept as SpaceByCase produced it.
            Dictionary<string, string> mapping = new Dictionary<string, string>();
            mapping.Add("User User Mapping Added", "User DMS Credential Added");
            mapping.Add("User User Mapping Modified", "User DMS Credential Modified");
            mapping.Add("User User Mapping Removed", "User DMS Credential Removed");
            mapping.Add("Group Dms Credential Added", "Group DMS Credential Added");
            mapping.Add("Group Dms Credential Modified", "Group DMS Credential Modified");
            mapping.Add("Group Dms Credential Removed", "Group DMS Credential Removed");
            foreach (int i in Enum.GetValues(typeof(AuditTrailCode)))
            {
                // The kept codes are 6001 to 6999 and, through the inner test, 5057 to 5059; every
                // other code is skipped.
                if (i <= 6000 || i>=7000)
                {
                    if (!(i >= 5057 && !(i > 5059)))
                    {
                        continue;
                    }
                }
                string textField = SpaceByCase(Enum.GetName(typeof(AuditTrailCode), i));
                string mappedValue;
                // TryGetValue leaves mappedValue null when the name has no entry, which the null
                // check below relies on.
                mapping.TryGetValue(textField, out mappedValue);
                if (mappedValue!=null)
                {
                    textField = mappedValue;
                }
                result.Add(textField, i);
            }
            return result;
        }

        /// <summary>
        /// Gets pub action codes
        /// </summary>
        /// <returns>Dictionary of action name as key and action code as value</returns>
        public IDictionary<string, int> GetPubActionCodes()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (int i in Enum.GetValues(typeof(AuditTrailCode)))
            {
                // The comparison is strict, so 7000 itself is not included.
                if (i > 7000)
                {
                    string textField = SpaceByCase(Enum.GetName(typeof(AuditTrailCode), i));
                    result.Add(textField, i);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets node action code
        /// </summary>
        /// <returns>Dictionary of action name as key and action code as value</returns>
        public IDictionary<string, int> GetNodeActionCodes()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (int i in Enum.GetValues(typeof(AuditTrailCode)))
            {
                // Keeps codes 3001 to 5049 inclusive.
                if (i > 3000 && i < 5050)
                {
                    string textField = SpaceByCase(Enum.GetName(typeof(AuditTrailCode), i));
                    result.Add(textField, i);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets pub node action codes
        /// </summary>
        /// <returns>Dictionary of action name as key and action code as value</returns>
        public IDictionary<string, int> GetPubNodeActionCodes()
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (int i in Enum.GetValues(typeof(AuditTrailCode)))
            {
                string textField = SpaceByCase(Enum.GetName(typeof(AuditTrailCode), i));
                // Filters by name rather than by number, so any code whose spaced name starts with
                // Node is kept, whatever its range.
                if(textField.StartsWith("Node"))
                    result.Add(textField, i);
            }
            return result;
        }
        /// <summary>
        /// Inserts a space before each uppercase letter after the first character. For "UserAdded",
        /// the capital at index 4 writes "User " and moves flush to 4; after the loop i is 9 and
        /// the rest, "Added", is appended to give "User Added". Each capital starts a new word, so
        /// a run of capitals is split letter by letter, and "ABCWord" gives "A B C Word".
        /// </summary>
        private string SpaceByCase(string str)
        {
            string result = "";
            int flush = 0;
            // Strings of zero or one character are returned unchanged.
            if (str.Length <= 1)return str;
            int i;
            for (i = 1; i < str.Length; ++i)
            {
                if (Char.IsUpper(str, i))
                {
                    result +=
                        str.Substring(flush, i - flush) + ' ';
                    // flush marks where the current word, not yet written to result, begins.
                    flush = i;
                }
            }
            if (flush < i - 1)
                result += str.Substring(flush, i - flush);
            return result;
        }
    }
}
