using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Serializable base type. Equals compares every public property of the runtime type by
    /// reflection, and the first mismatch stops the comparison.
    /// </summary>
    [Serializable, DataContract]
    public abstract class BaseEntity
    {
        /// <summary>
        /// GetHashCode is not overridden here, so equal instances can still hash differently in
        /// dictionaries and sets.
        /// </summary>
        public override bool Equals(object actual)
        {
            bool isSame = true;
            if (!this.GetType().IsInstanceOfType(actual))
            {
                return false;
            }
            // Properties are read from this object's runtime type, so the argument must expose the
            // same properties. A null argument or one of an unrelated type returns false above.
            var infos = this.GetType().GetProperties();
            foreach (var info in infos)
            {
                var actualVal = info.GetValue(this);
                // The argument is non-null and an instance of this object's type here, so GetValue
                // can read it.
                var expVal = info.GetValue(actual);
                // object.Equals compares collections by reference, so two list properties with the
                // same contents count as different.
                if (!object.Equals(actualVal, expVal))
                {
                    isSame = false;
                    break;
                }
            }

            return isSame;
        }
    }
}
