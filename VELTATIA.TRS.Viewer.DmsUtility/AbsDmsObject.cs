using System.Collections.Generic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// This is the common base class for all business entities that support attributes.
    /// </summary>
    public abstract class AbsDmsObject
    {
        /// <summary>
        /// This method creates the attributes list.
        /// </summary>
        /// <returns>List of Attributes.</returns>
        protected abstract List<DmsAttribute> GetAttributes();

        /// <summary>
        /// Gets the list of attributes that are associated with this entity.
        /// </summary>
        public virtual List<DmsAttribute> Attributes
        {
            get
            {
                // Loaded on first read and then cached, so GetAttributes runs at most once unless
                // it returns null, in which case it is called again on every read.
                if (_attributes == null)
                {
                    _attributes = GetAttributes();
                }
                return _attributes;
            }
        }

        /// <summary>
        /// List of Attributes.
        /// </summary>
        protected List<DmsAttribute> _attributes = null;
    }
}
