/*
 * Fetches a template, named by its file name, as an XmlDocument through a metadata service
 * channel. The channel comes from the inherited DBServiceFactory, is used for one call and is
 * disposed in a finally block. The call runs inside a timer scope labelled with the class and
 * method, and errors are logged and rethrown.
 */
using System;
using System.Reflection;
using System.Xml;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    public class XmlMetadataRepository : DBBaseRepository<IXmlMetadataServiceFactory, IMetaDataService>, IXmlMetadataRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public XmlDocument GetTemplateXml(string fileName)
        {
            IMetaDataService channel = null;

            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: XmlMetadataRepository function: "
                + MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    channel = DBServiceFactory.CreateChannel();
                    // fileName goes to the service as given; the returned XmlDocument is handed
                    // back here without parsing or checks.
                    return channel.GetTemplateXml(fileName);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetTemplateXml threw exception: ", ex);
                    }
                    throw;
                }
                finally
                {
                    if (channel != null)
                        channel.Dispose();
                }
            }
        }
    }
}
