/*
 * Adds no behavior. Its single constructor passes node group, key, value and order straight to the
 * core MetaData.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class MetaData : VELTATIA.TRS.Common.Core.Logic.MetaData
    {
        #region Constructors

        public MetaData(INodeGroup nodeGroup, string key, string value, long order) : base(nodeGroup, key, value, order)
        {
        }

        #endregion Constructors
    }
}
