/*
 * Reuses the common region AttributeNames unchanged for eCTD regional code.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class AttributeNames : Common.Region.Core.Base.Logic.AttributeNames
    {
        public AttributeNames()
            : base()
        { }
    }
}
