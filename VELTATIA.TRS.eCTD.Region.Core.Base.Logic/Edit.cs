namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// eCTD side of the regional editing logic; the editing itself is the common region's. A region
    /// gives its own metadata variable by overriding metadataVariable.
    /// </summary>
    public abstract class Edit : VELTATIA.TRS.Common.Region.Core.Base.Logic.Edit, Interface.IEdit
    {
        protected Edit()
        {
        }
    }
}
