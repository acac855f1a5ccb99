/*
 * Extends the common server package contract with the region pieces used on the server: the server
 * region DTD, XML and schema services, the leaf object, the eCTD template, the special folder
 * definitions and a profile. All members are settable, so the package is filled in from outside
 * before use.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Interface
{
    public interface IServerMefPackage : VELTATIA.TRS.Common.Package.Interface.IServerMefPackage
    {
        IServerRegionDtd EctdRegionDtd { get; set; }
        IXmlServices XmlServices { get; set; }
        ISchemaService SchemaServices { get; set; }
        VELTATIA.TRS.Common.Core.Interface.ILeafObject LeafObject { get; set; }
        IEctdTemplate EctdTemplate { get; set; }
        IEnumerable<ISpecialFolderDefinition> SpecialFolderDefinitions { get; set; }
        IProfile Profile { get; set; }
    }
}
