/*
 * Extends the common client package with settable slots for the function DTD, leaf, folder, doc
 * view document, eCTD Elneren DTD and template.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Interface
{
    /// <summary>
    /// The base interface has this interface's simple name, so it stays fully qualified; left
    /// unqualified, the name would refer to this interface itself and form a cycle.
    /// </summary>
    public interface IClientMefPackage : VELTATIA.TRS.Common.Package.Interface.IClientMefPackage
    {
        IElnerenFuncDtd CommonElnerenFuncDtd { get; set; }
        ILeafObject LeafObject { get; set; }
        IFolderObject FolderObject { get; set; }
        IDocViewDocument DocViewDocument { get; set; }
        VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.IClientElnerenDtd EctdElnerenDtd { get; set; }
        IEctdTemplate EctdTemplate { get; set; }
    }
}
