/*
 * Holds one mapping record, an integer index plus four strings, all set by the constructor;
 * afterwards the index stays fixed while the four strings can be reassigned through their
 * properties.
 */
using System;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    public class UserMapping
    {
        #region Private Variable
        private int _index = 0;
        private string _dms = null;
        private string _volume = null;
        private string _username = null;
        private string _password = null;
        #endregion

        /// <summary>
        /// Stores every argument as given with no checks, so null or empty strings and any index,
        /// including a negative one, are accepted; the field initializers are always overwritten
        /// here.
        /// </summary>
        public UserMapping(int index, string dms, string volume, string username, string password)
        {
            _index = index;
            _dms = dms;
            _volume = volume;
            _username = username;
            _password = password;
        }

        #region Property
        /// <summary>
        /// Has no setter, so the index can only be chosen at construction.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
        }

        public string Dms
        {
            get
            {
                return _dms;
            }
            set
            {
                _dms = value;
            }
        }
        public string Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        /// <summary>
        /// Returns and accepts the string exactly as stored, with no transformation.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
        #endregion
    }

}
