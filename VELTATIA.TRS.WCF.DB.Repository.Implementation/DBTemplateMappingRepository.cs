using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// Pass-through to the template mapping service. Each supported call opens its own channel, so
    /// no channel state carries over between calls.
    /// </summary>
    public class DBTemplateMappingRepository : DBBaseRepository<IDBTemplateMappingServiceFactory, IDBTemplateMappingService>, IDBTemplateMappingRepository
    {
        /// <summary>
        /// The logger is named after this class. The messages below add only the method name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Int64? AddNew(EctdTemplatemapping param)
        {
            try
            {
                // The timer wraps the channel block, so the measured time includes creating and
                // disposing the channel, not just the remote call.
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: AddNew"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        // The return value is evaluated before the channel is disposed, so the
                        // caller gets the result even though the channel closes on exit.
                        return channel.AddNew(param);
                    }
                }
            }
            catch (Exception ex)
            {
                // Both using blocks have been left by now, so the timer has already stopped. The
                // bare throw keeps the original stack trace.
                if (Log.IsErrorEnabled)
                    Log.Error("AddNew threw exception: ", ex);
                throw;
            }
        }

        public Int64? Delete(Int64 param)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lookup by key always throws. Callers must use the query methods below instead.
        /// </summary>
        public EctdTemplatemapping Find(Int64 param)
        {
            throw new NotSupportedException();
        }

        public DataSet GetAllTemplateMappings()
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: GetAllTemplateMappings"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.GetAllTemplateMappings();
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetAllTemplateMappings threw exception: ", ex);
                throw;
            }
        }

        public DataSet GetTemplateMappings(String dtdType, String dtdVersion)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: GetTemplateMappings"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        // Forwarded to Query2DataSet with dtdType first and dtdVersion second. The
                        // argument order must match the service contract.
                        return channel.Query2DataSet(dtdType, dtdVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetTemplateMappings threw exception: ", ex);
                throw;
            }
        }

        public String GetMappedElementNameByDtdAndTemplateNodeId(String dtdType, String dtdVersion, String templateNodeId)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: GetMappedElementNameByDtdAndTemplateNodeId"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.GetMappedElementNameByDtdAndTemplateNodeId(dtdType, dtdVersion, templateNodeId);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetMappedElementNameByDtdAndTemplateNodeId threw exception: ", ex);
                throw;
            }
        }

        public DataSet GetTemplateMappingsByElementName(string elementName)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: GetTemplateMappingsByElementName"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        // Forwarded to Query1DataSet with the element name as its only argument.
                        return channel.Query1DataSet(elementName);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetTemplateMappingsByElementName threw exception: ", ex);
                throw;
            }
        }

        public IList<EctdTemplatemapping> GetTemplateMappingsByTemplateNodeId(String templateNodeId)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: GetTemplateMappingsByTemplateNodeId"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        // The list from the service is returned as given. This layer adds no
                        // filtering or null check.
                        return channel.GetTemplateMappingsByTemplateNodeId(templateNodeId);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetTemplateMappingsByTemplateNodeId threw exception: ", ex);
                throw;
            }
        }

        public Int64? Update(EctdTemplatemapping param)
        {
            try
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBTemplateMappingRepository function: Update"))
                {
                    using (IDBTemplateMappingService channel = DBServiceFactory.CreateChannel())
                    {
                        return channel.Update(param);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                throw;
            }
        }
    }
}
