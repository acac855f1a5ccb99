/*
 * Holds one metadata name and value with its order and optional version; the order is fixed at
 * construction, while the other values stay settable.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetaDataInfo : IMetaDataInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public long Order { get; private set; }
        public string Version { get; set; }

        public MetaDataInfo(string name, string value, long order, string version = null)
        {
            Name = name;
            Value = value;
            Order = order;
            Version = version;
        }
    }
}
