/*
 * Extends the common server package with settable XML and schema services, leaf, template and
 * function DTD, plus a read-only schema path.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Interface
{
    /// <summary>
    /// The base interface has this interface's simple name, so it stays fully qualified; left
    /// unqualified, the name would refer to this interface itself.
    /// </summary>
    public interface IServerMefPackage : VELTATIA.TRS.Common.Package.Interface.IServerMefPackage
    {
        IXmlServices XmlServices { get; set; }
        ISchemaService SchemaServices { get; set; }
        VELTATIA.TRS.Common.Core.Interface.ILeafObject LeafObject { get; set; }
        IEctdTemplate EctdTemplate { get; set; }
        IElnerenFuncDtd CommonElnerenFuncDtd { get; set; }
        string SchemaPath { get; }
    }
}
