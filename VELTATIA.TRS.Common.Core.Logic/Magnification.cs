using System;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Magnification Definitions
    /// </summary>
    public class Magnification : IMagnification
    {
        private ILog _logger = LogManager.GetLogger(typeof(Magnification));
        /// <summary>
        /// None is the fallback whenever the string constructor cannot parse its input.
        /// </summary>
        private readonly MagnificationType _type = MagnificationType.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="Magnification"/> class.
        /// </summary>
        /// <param name="magnification">The magnification.</param>
        public Magnification(long magnification)
        {
            // Narrows to int before the enum cast, so values outside int range wrap. Undefined
            // numbers are kept as they are and give an empty string from ToString.
            _type = (MagnificationType)(int)magnification;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Magnification"/> class.
        /// </summary>
        /// <param name="magnification">The magnification.</param>
        public Magnification(string magnification)
        {
            try
            {
                // Case-insensitive, and accepts either member names or numeric text. A null or
                // unknown name throws and is caught below.
                _type = (MagnificationType)Enum.Parse(typeof(MagnificationType), magnification, true);
            }
            catch (Exception ex)
            {
                // Logged at Debug only, so bad input falls back to None without anything being
                // raised to the caller.
                _logger.Debug("Invalid magnification passed to GARVANEX.Vcm.Magnification constructor.  Defaulting to None.", ex);
                _type = MagnificationType.None;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public virtual int Value
        {
            get { return (int)_type; }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override string ToString()
        {
            // Maps the type to its PDF destination code. User and Automatic both give "XYZ", and
            // any unmapped type gives an empty string.
            switch (_type)
            {
                case MagnificationType.FitVertical:
                    return "FitV";
                case MagnificationType.Fit:
                    return "Fit";
                case MagnificationType.FitRectangle:
                    return "FitR";
                case MagnificationType.FitBoundingBoxHeight:
                    return "FitBH";
                case MagnificationType.FitBoundingBoxWidth:
                    // The width-fitting type maps to "FitH", not a "FitBW" form.
                    return "FitH";
                case MagnificationType.User:
                case MagnificationType.Automatic:
                    return "XYZ";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"></see> to compare with the current <see cref="T:System.Object"></see>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
	    {
		    // A reference match short-circuits here; otherwise only the stored type is compared.
		    if (base.Equals(obj)) return true;
		    // Only Magnification instances compare equal, so other IMagnification implementations
		    // with the same value do not.
		    if (!(obj is Magnification)) return false;
    		
		    Magnification mag = (Magnification)obj;

            if (this._type != mag._type) return false;

		    return true;
	    }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"></see> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override int GetHashCode()
	    {
		    // Hashes on the type alone, matching Equals so equal instances hash the same.
		    return _type.GetHashCode();
	    }

        /// <summary>
        /// Determines whether [is equal to] [the specified IMagnification].
        /// </summary>
        /// <param name="magnification1">The magnification1.</param>
        /// <param name="magnification2">The magnification2.</param>
        /// <returns>
        /// 	<c>true</c> if [is equal to] [the specified magnification1]; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Equals(IMagnification magnification1, IMagnification magnification2)
        {
            // Reference check first, so two nulls count as equal, and one null with one non-null
            // counts as unequal.
            if (magnification1 == magnification2) return true;
            if (magnification1 == null || magnification2 == null) return false;

            return magnification1.Equals(magnification2);
        }

    }
}
