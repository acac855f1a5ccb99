/*
 * Inherits the core publication summary logic unchanged, adding no members of its own.
 */
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public class PubAppSummaryLogic : Core.Logic.PubAppSummaryLogic
    { }
}
