/*
 * Wraps a node group's metadata collection so that two groups' property sets can be compared entry
 * by entry.
 */
namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
    using System.Collections;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.eCTD.Core.Interface.Agents;
    using IProperties = VELTATIA.TRS.eCTD.Core.Interface.Agents.IProperties;
    public class Properties : IProperties
    {
        public CollectionBase _properties { get; } = null;
        public Properties(MetaDataCollection properties)
        {
            this._properties = properties;
        }
        /// <summary>
        /// The other object must be a Properties instance because of the casts. Null collections
        /// count as zero entries, so two empty sets match. Otherwise each of the other's entries is
        /// looked up by name in this collection and compared with ValueEquals. Example: {Title=A,
        /// Level=1} against {Title=A, Level=2}: both counts are 2, Level differs, so the result is
        /// false.
        /// </summary>
        public virtual bool IsCompatible(IProperties properties)
        {
            var count1 = this._properties == null ? 0 : this._properties.Count;
            var count2 = properties == null || ((Properties)properties)._properties == null ? 0 : ((Properties)properties)._properties.Count;
            if (count1 != count2)
                return false;
            if (count1 == 0)
                return true;
            foreach (IMetaData property in ((Properties)properties)._properties)
            {
                if (this._properties is MetaDataCollection metaDatas)
                {
                    var metaData = metaDatas.GetMetaData(property.Name);
                    if (!property.ValueEquals(metaData))
                        return false;
                }
            }
            return true;
        }
    }
}
