using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.Compile
{
    /// <summary>
    /// Abstract ELNEREN property type for compilation; concrete property kinds derive from it, and the
    /// base holds all logic.
    /// </summary>
    public abstract class Property : Core.Base.Compile.Property
    {
        public Property(IDocContent docContent, ILeafObject leaf, ISchema schema)
            : base(docContent, leaf, schema)
        {
        }
    }
}
