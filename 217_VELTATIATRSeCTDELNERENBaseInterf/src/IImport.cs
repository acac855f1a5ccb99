using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.Import;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IImport
    {

    }
}
