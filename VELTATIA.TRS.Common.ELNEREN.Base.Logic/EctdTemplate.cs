/*
 * Adds no members; ELNEREN templates reuse the core EctdTemplate behavior unchanged.
 */
namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class EctdTemplate : VELTATIA.TRS.Common.Core.Logic.EctdTemplate
    {
        #region Methods

        #endregion Methods
    }
}
