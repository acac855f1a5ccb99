using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Describes a version label.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ImplicitLabel))]
    [KnownType(typeof(SymbolicLabel))]
    public class Label : BaseLabel
    {
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// An <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Returns Value unchanged; ImplicitLabel and SymbolicLabel inherit this, so subclasses
            // print the same way.
            return Value;
        }
    }
}
