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
            // Properties are read from this object's runtime type, so the argument must expose the
            // same properties. If it has a different type, GetValue throws.
            var infos = this.GetType().GetProperties();
            foreach (var info in infos)
            {
                var actualVal = info.GetValue(this);
                // A null argument makes GetValue throw for an instance property instead of
                // returning false.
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
