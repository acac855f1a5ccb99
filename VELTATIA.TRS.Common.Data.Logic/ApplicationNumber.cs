/*
 * Wraps an application number string, checks that it is exactly six digits, and converts it to a
 * long or returns it unchanged.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Common.Data.Logic
{
    public class ApplicationNumber : IApplicationNumber
    {
        #region /// Data fields ///

        protected readonly string _number = null;

        #endregion

        #region /// Methods ///

        public ApplicationNumber(string number)
        {
            _number = number;
        }

        #endregion

        #region /// Properties ///

        public virtual bool IsValid
        {
            get
            {
                if (_number == null || _number.Length == 0)
                    return false;

                // Only exactly six digits pass, so "012345" is valid while "12345" and "1234567"
                // are not.
                return Regex.IsMatch(_number, @"^[0-9]{6}$");
            }
        }

        #endregion

        public virtual long ToInt64()
        {
            // IsValid is not checked first, so long.Parse throws on null or non-numeric text.
            return long.Parse(_number);
        }

        public override string ToString()
        {
            return _number;
        }
    }
}
