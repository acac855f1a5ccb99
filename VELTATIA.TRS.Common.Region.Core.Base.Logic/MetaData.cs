/*
 * Region-level metadata that forwards its constructors to the core MetaData and gives subclasses a
 * protected ClientRegion property. NodeGroup.CopyPropertiesFrom creates its copies as this type.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class MetaData : Common.Core.Logic.MetaData
    {
        protected IClientRegion ClientRegion { get; set; }

        public MetaData()
        {
        }

        public MetaData(INodeGroup nodeGroup, string key, string value, long order)
            : base(nodeGroup, key, value, order)
        {
        }

        /// <summary>
        /// Same as the four-argument form, but also passes a file name to the base.
        /// </summary>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order, string fileName)
            : base(nodeGroup, key, value, order, fileName)
        {
        }
    }
}
