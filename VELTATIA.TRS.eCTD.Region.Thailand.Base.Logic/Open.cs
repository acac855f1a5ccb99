/*
 * Uses the shared open behaviour unchanged for this region; the class declares no members of its
 * own and re-lists the shared IOpen interface.
 */
using System.Net.Mime;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using VELTATIA.TRS.Job.Interface;
using Unity.Resolution;
using IImport = VELTATIA.TRS.eCTD.Core.Interface.Import.IImport;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
	public class Open : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Open , VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IOpen
    {}
}
