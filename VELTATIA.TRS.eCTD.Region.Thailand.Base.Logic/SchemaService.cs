/*
 * Declares the Thailand region schema service as a subclass of the core region schema service that
 * adds no members. All of its behaviour comes from that base.
 */
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Static;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class SchemaService : Core.Base.Logic.SchemaService
    {
    }
}
