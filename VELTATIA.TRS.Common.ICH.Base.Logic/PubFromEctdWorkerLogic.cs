/*
 * Inherits the core worker logic for publishing from eCTD unchanged, with no members added at this
 * level.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Integration.Core;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public class PubFromEctdWorkerLogic : Core.Logic.PubFromEctdWorkerLogic
    { }
}
