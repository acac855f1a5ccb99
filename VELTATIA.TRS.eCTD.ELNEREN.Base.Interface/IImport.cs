using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    /// <summary>
    /// Imports the study tagging files (ELNEREN) of a submission; they are its only leaves.
    /// </summary>
    public interface IImport : VELTATIA.TRS.eCTD.Core.Interface.Import.IImport
    {
        IEnumerable<Import.IElneren> Stfs { get; }
    }
}
