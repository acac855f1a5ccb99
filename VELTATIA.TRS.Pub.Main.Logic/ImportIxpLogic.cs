/*
 * Declares ImportIxpLogic as an implementation of IImportIxpLogic; the class body declares no
 * members of its own.
 */
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Unity;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public class ImportIxpLogic : IImportIxpLogic
    {
    }
}
