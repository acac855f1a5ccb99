/*
 * Forwards ACL entry operations and privilege queries to a service channel, one call per method,
 * and hands back whatever the service returns. Every method follows the same sequence: start a
 * database run timer, create a fresh channel from DBServiceFactory, make a single service call,
 * log and rethrow any exception, then dispose the channel before the timer closes. The only state
 * shared between calls is the static logger and the inherited factory, so a channel never outlives
 * the method that created it and no call depends on another having run first. Inputs are passed
 * through without validation.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data;
using System.Reflection;
using log4net;


namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The base class is closed over the ACL entry factory and service interfaces;
    /// DBServiceFactory, used by every method, is not declared here and comes through that base.
    /// </summary>
    public class DBAclEntryRepository : DBBaseRepository<IDBAclEntryServiceFactory, IDBAclEntryService>, IDBAclEntryRepository
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection when the
        /// type initialises; it is used for both the run timers and the error messages.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region  IAclEntryDBAccess
        /// <summary>
        /// Returns the service's nullable result unchanged; param is not checked here, so a null
        /// entry reaches the service as is.
        /// </summary>
        public long? AddNew(VelvovoAclentry param)
        {
            // Declared null outside the try so the finally block can tell whether CreateChannel
            // succeeded; if creation throws, channel stays null and Dispose is skipped.
            IDBAclEntryService channel = null;
            // The timer's using block encloses the try, catch and finally, so the measured span
            // covers channel creation, the call and disposal, and it also closes on the failure
            // path; the label text is the only thing naming the method, so it must be updated when
            // a method is copied.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: AddNew"))
            {
                // A new channel is made per call, and the return inside try still runs the finally
                // before the value leaves the method. The catch writes the error only when error
                // level is enabled and then uses a bare throw, which keeps the original stack
                // trace for the caller.
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).AddNew(param); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"AddNew threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Looks up a single entry by its key and returns whatever the service produces; a key with
        /// no match gives the service's result unchanged, with no null handling here.
        /// </summary>
        public VelvovoAclentry Find(long param)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: Find"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).Find(param); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"Find threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Same channel pattern as AddNew; the nullable long from the service's Update is returned
        /// unchanged.
        /// </summary>
        public long? Update(VelvovoAclentry param)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: Update"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).Update(param); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"Update threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Deletes by key; the service's nullable result is passed back untouched.
        /// </summary>
        public long? Delete(long param)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: Delete"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).Delete(param); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"Delete threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Unlike Delete, takes the whole entry object rather than its key and forwards it to the
        /// service's DeleteDbObject.
        /// </summary>
        public long? DeleteDbObject(VelvovoAclentry param)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: DeleteDbObject"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).DeleteDbObject(param); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"DeleteDbObject threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Maps to the service operation Query1DataSet, not to an operation of the same name, so
        /// renaming either side must keep this pairing.
        /// </summary>
        public DataSet GetAclEntryPrivilegeInfor(long userKey)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetAclEntryPrivilegeInfor"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).Query1DataSet(userKey); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetAclEntryPrivilegeInfor threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Maps to Query2DataSet, passing userKey and isCombined in that order.
        /// </summary>
        public DataSet GetPrivilegeByUserkey(long userKey, bool isCombined)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetPrivilegeByUserkey"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).Query2DataSet(userKey, isCombined); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetPrivilegeByUserkey threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Maps to Query4DataSet; the four arguments go through in the order they are received, so
        /// the service signature must keep that order.
        /// </summary>
        public DataSet GetPrivilege(long userKey, long objectKey, int objectType, bool isCombined)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetPrivilege"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).Query4DataSet(userKey, objectKey, objectType, isCombined); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetPrivilege threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Forwards to the service operation of the same name; the argument order here is
        /// securityId, combined, appid.
        /// </summary>
        public DataSet GetSubmissionPriv(long securityId, bool combined, long appid)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetSubmissionPriv"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetSubmissionPriv(securityId, combined, appid); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetSubmissionPriv threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// objectTypes is sent to the service as received; a null or empty array is neither checked
        /// nor replaced here.
        /// </summary>
        public DataSet GetPrivilegeDataSet(long userKey, bool isUser, bool combined, long productId, int[] objectTypes)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetPrivilegeDataSet"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetPrivilegeDataSet(userKey, isUser, combined, productId, objectTypes); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetPrivilegeDataSet threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// appNameorKey is typed object, so either a name or a key can be forwarded; whatever is
        /// passed goes to the service without conversion.
        /// </summary>
        public DataSet GetApplicationPrivilege(long userKey, bool isUser, bool combined, object appNameorKey)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetApplicationPrivilege"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetApplicationPrivilege(userKey, isUser, combined, appNameorKey); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetApplicationPrivilege threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Takes the same inputs as GetApplicationPrivilege plus includeDeleted, and forwards them
        /// to the service's GetApplicationPrivilegeAndDeleted.
        /// </summary>
        public DataSet GetApplicationPrivilegeAndDeleted(long userKey, bool isUser, bool combined, object appNameorKey, bool includeDeleted)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetApplicationPrivilegeAndDeleted"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return channel.GetApplicationPrivilegeAndDeleted(userKey, isUser, combined, appNameorKey, includeDeleted); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetApplicationPrivilegeAndDeleted threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }
        }
        /// <summary>
        /// Takes an application id as a long and forwards it together with userKey and combined.
        /// </summary>
        public DataSet GetApplicationPriv(long userKey, bool combined, long appid)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetApplicationPriv"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetApplicationPriv(userKey, combined, appid); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetApplicationPriv threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Forwards userKey, combined, appid and subid in that order; the service operation uses
        /// the same spelling as this method's name.
        /// </summary>
        public DataSet GetAllPrivilgeDataSet(long userKey, bool combined, long appid, long subid)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetAllPrivilgeDataSet"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetAllPrivilgeDataSet(userKey, combined, appid, subid); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetAllPrivilgeDataSet threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Forwards only userKey and combined, with no application id, to the matching service
        /// operation.
        /// </summary>
        public DataSet GetAllPrivilgeDataSetWithoutApplication(long userKey, bool combined)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetAllPrivilgeDataSetWithoutApplication"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetAllPrivilgeDataSetWithoutApplication(userKey, combined); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetAllPrivilgeDataSetWithoutApplication threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Here combined comes before isUser, the reverse of the order in GetPrivilegeDataSet and
        /// GetApplicationPrivilege, so callers passing two bools must take care.
        /// </summary>
        public DataSet GetSubmissionPrivilege(long userKey, bool combined, bool isUser, long appid)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetSubmissionPrivilege"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetSubmissionPrivilege(userKey, combined, isUser, appid); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetSubmissionPrivilege threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Forwards userkey and iscombined unchanged to the service's GetObjectKey and returns its
        /// DataSet.
        /// </summary>
        public DataSet GetObjectKey(long userkey,bool iscombined)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetObjectKey"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetObjectKey(userkey,iscombined); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetObjectKey threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Takes only a product id; the DataSet comes straight from the service.
        /// </summary>
        public DataSet GetEctdAclEntriesByProduct(long productId)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetEctdAclEntriesByProduct"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetEctdAclEntriesByProduct(productId); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetEctdAclEntriesByProduct threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Same shape as GetEctdAclEntriesByProduct, but calls the service's
        /// GetPubAclEntriesByProduct.
        /// </summary>
        public DataSet GetPubAclEntriesByProduct(long productId)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetPubAclEntriesByProduct"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetPubAclEntriesByProduct(productId); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetPubAclEntriesByProduct threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        /// <summary>
        /// Forwards userId, isUser and combined; the returned DataSet is not inspected or altered
        /// here.
        /// </summary>
        public DataSet GetPublicationPrivileges(long userId, bool isUser, bool combined)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetPublicationPrivileges"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetPublicationPrivileges(userId, isUser, combined); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetPublicationPrivileges threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }

        /// <summary>
        /// Shares its parameter list with GetSubmissionPriv but calls GetExtendedAccessDataSet; as
        /// in every method above, the channel is disposed in finally and any failure is logged and
        /// rethrown.
        /// </summary>
        public DataSet GetExtendedAccessDataSet(long securityId, bool combined, long appid)
        {
            IDBAclEntryService channel = null;
            using (LogTimerFactory.DatabaseRunTimer(Log, "Class: DBAclEntryRepository function: GetExtendedAccessDataSet"))
            {
                try { channel = DBServiceFactory.CreateChannel(); return (channel as IDBAclEntryService).GetExtendedAccessDataSet(securityId, combined, appid); }
                catch (Exception e) { if (Log.IsErrorEnabled) Log.Error(@"GetExtendedAccessDataSet threw exception: ", e); throw; }
                finally { if (channel != null) channel.Dispose(); }
            }            
        }
        #endregion        
    }    
}
