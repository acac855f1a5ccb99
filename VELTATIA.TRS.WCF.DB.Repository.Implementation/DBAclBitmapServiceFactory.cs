/*
 * Declares an empty factory class whose behaviour comes wholly from DBBaseFactory closed over
 * IDBAclBitmapService, exposed through IDBAclBitmapServiceFactory.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using log4net;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class DBAclBitmapServiceFactory : DBBaseFactory<IDBAclBitmapService>, IDBAclBitmapServiceFactory
    { }
}
