/*
 * Makes the base region metadata type available in this namespace, passing every constructor
 * argument unchanged to the base.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
  public  class MetaData : global::VELTATIA.TRS.Common.Region.Core.Base.Logic.MetaData
    {
        public MetaData() : base() { }
        public MetaData(INodeGroup nodeGroup, String key, String value, long order) : base(nodeGroup, key, value, order) { }

        /// <summary>
        /// Same as the four-argument form, with a file name also passed to the base.
        /// </summary>
        public MetaData(INodeGroup nodeGroup, String key, String value, long order, String fileName): base(nodeGroup, key, value, order, fileName) {}

    }
}
