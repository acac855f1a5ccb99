/*
 * Stores and reads per-user notification messages. Inserts go through the
 * spNotificationMessageInsert stored procedure, while listing, counting and status changes build
 * SQL text with ? placeholders. Each public method hands that text and a binding delegate to the
 * base-class helper, and the delegate adds parameters in the same order as the placeholders, since
 * they bind by position. Reads filter on Deleted = 0, and deletion is done by
 * UpdateNotificationMessages setting Deleted to 1. Delegates log and rethrow; public methods log
 * again and throw a new Exception built from CustomErrorDetail.
 */
using System;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.Common.Data.Domain;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class NotificationMessageDBAccess : DBAccess, INotificationMessageDBAccess
    {
        /// <summary>
        /// One logger per class, named after the declaring type and shared by all methods here.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "NotificationMessage"; }
        }

        /// <summary>
        /// Binds MessageType, then UserName (null sent as an empty string), then IsRead only when
        /// it is 0 or more. The conditional IsRead parameter must stay in step with the conditional
        /// " and IsRead = ? " clause that GetMessagesNotification builds from the same value;
        /// otherwise the placeholder and parameter counts diverge.
        /// </summary>
        protected DataTable GetMessagesNotificationDelegate(ITrsDbCommand cmd, NotificationMessage param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMessagesNotificationDelegate"))
            {
                try
                {                 
                    cmd.Parameters.Add("MessageType", OleDbType.TinyInt, 0, "MessageType").Value = param.MessageType;
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 255, "UserName").Value = param.UserName ?? string.Empty;
                    if (param.IsRead >= 0)
                    {
                        cmd.Parameters.Add("IsRead", OleDbType.TinyInt, 0, "IsRead").Value = param.IsRead;
                    }
                        
                    return QueryTableDelegate(cmd, "tbNotificationMessageByType");
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds MessageType then UserName for the count query. The IsRead = 0 and Deleted = 0
        /// conditions are literals in the SQL, so no read-state parameter is needed.
        /// </summary>
        protected DataTable CountMessagesNotificationByMessageTypeDelegate(ITrsDbCommand cmd, NotificationMessage param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "CountMessagesNotificationByMessageTypeDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MessageType", OleDbType.TinyInt, 0, "MessageType").Value = param.MessageType;
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 255, "UserName").Value = param.UserName ?? string.Empty;

                    return QueryTableDelegate(cmd, "tbCountMessagesNotificationByMessageType");
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds one BigInt parameter per comma-separated key, named NotificationMessageKey0,
        /// NotificationMessageKey1 and so on. They are added in list order, so each fills the
        /// matching ? that UpdateNotificationMessages built from the same string. For "10,11,12"
        /// the three ? receive 10, 11 and 12. Convert.ToInt64 accepts surrounding spaces, as in
        /// "10, 11", and throws FormatException for a non-numeric piece. Returns the
        /// ExecuteNonQuery count.
        /// </summary>
        protected int UpdateNotificationMessagesDelegate(ITrsDbCommand cmd, string keys)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateNotificationMessagesDelegate"))
            {
                try
                {
                    string[] arrKeys = keys.Split(',');
                    for (int i = 0; i < arrKeys.Length; i++)
                    {                 
                        cmd.Parameters.Add(String.Format("{0}{1}", "NotificationMessageKey", i), OleDbType.BigInt, 0, "NotificationMessageKey").Value = Convert.ToInt64(arrKeys[i]);
                    }
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateNotificationMessagesDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the user name, with null sent as an empty string, for the single ? in
        /// CountUnReadMessage's query.
        /// </summary>
        protected DataTable CountUnReadMessageDelegate(ITrsDbCommand cmd, string userName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "CountUnReadMessageDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 255, "UserName").Value = userName ?? string.Empty;

                    return QueryTableDelegate(cmd, "tbCountUnReadMessage");
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountUnReadMessageDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts a message through spNotificationMessageInsert and returns the key that
        /// AddNewDelegate reads from the output parameter.
        /// </summary>
        public Int64? AddNew(NotificationMessage param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    Int64? insertedId = TrsGenericConnectCommand1Param<Int64?, NotificationMessage>("AddNew", CommandType.StoredProcedure, "spNotificationMessageInsert", AddNewDelegate, param);
                    return insertedId;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("AddNew threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Registers the output key parameter first, then binds UserName, Message, Status, Deleted,
        /// MessageType, CreateDate and IsRead. Null UserName and Message are sent as empty strings;
        /// the other fields are sent as they are. The key is read only after ExecuteNonQuery,
        /// because execution is what fills the output parameter.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand cmd, NotificationMessage param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter notificationMessageKeyPrm = cmd.Parameters.Add("NotificationMessageKey", OleDbType.BigInt, 0, "NotificationMessageKey");
                    notificationMessageKeyPrm.Direction = ParameterDirection.Output;

                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 255, "UserName").Value = param.UserName ?? string.Empty;

                    cmd.Parameters.Add("Message", OleDbType.VarWChar, 2000, "Message").Value = param.Message ?? string.Empty;

                    cmd.Parameters.Add("Status", OleDbType.TinyInt, 0, "Status").Value = param.Status;

                    cmd.Parameters.Add("Deleted", OleDbType.TinyInt, 0, "Deleted").Value = param.Deleted;

                    cmd.Parameters.Add("MessageType", OleDbType.TinyInt, 0, "MessageType").Value = param.MessageType;

                    cmd.Parameters.Add("CreateDate", OleDbType.Date, 0, "CreateDate").Value = param.CreateDate;

                    cmd.Parameters.Add("IsRead", OleDbType.TinyInt, 0, "IsRead").Value = param.IsRead; 


                    cmd.ExecuteNonQuery();
                    return ((Int64?) notificationMessageKeyPrm.Value);
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Lists a user's non-deleted messages of one type, newest CreateDate first, in a DataSet
        /// named dsNotificationMessageByType. category filters on IsRead when it is 0 or more and
        /// is ignored when negative. For example, type 2 with category -1 lists read and unread
        /// messages, while category 0 lists only rows with IsRead = 0.
        /// </summary>
        public DataSet GetMessagesNotification(int type, int category, string userName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetMessagesNotification");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMessagesNotification"))
            {
                try
                {
                    System.Text.StringBuilder sbQuery = new System.Text.StringBuilder(" where Deleted = 0 and MessageType = ? and UserName = ? ");
                    // The IsRead clause is appended under the same category >= 0 test that
                    // GetMessagesNotificationDelegate applies, which keeps placeholders and
                    // parameters paired.
                    sbQuery = category >= 0 ? sbQuery.Append(" and IsRead = ? ") : sbQuery;

                    // Build where clause
                    var query = string.Format(@"select * from VELVOVO_NOTIFICATIONMESSAGE {0} order by CreateDate desc", sbQuery);
                    
                    DataSet results = new DataSet("dsNotificationMessageByType");
                  

                    // category reaches the delegate as IsRead on a temporary NotificationMessage
                    // that carries only the three filter values.
                    DataTable tbResults = TrsGenericConnectCommand1Param<DataTable, NotificationMessage>("GetMessagesNotification",
                                                                            CommandType.Text, query, GetMessagesNotificationDelegate,
                                                                            new NotificationMessage() {MessageType = type, IsRead = category, UserName = userName});
                    results.Tables.Add(tbResults);
                    return results;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetMessagesNotification threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("GetMessagesNotification threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Counts a user's non-deleted messages of one type that have IsRead = 0.
        /// </summary>
        public int CountMessagesNotificationByMessageType(int type, string userName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside CountMessagesNotificationByMessageType");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountMessagesNotificationByMessageType"))
            {
                try
                {
                    System.Text.StringBuilder sbQuery = new System.Text.StringBuilder(@" where Deleted = 0 and IsRead  = 0 and MessageType = ? and  UserName = ? ");

                    // Build where clause
                    var query = string.Format("SELECT count(MessageType) FROM VELVOVO_NOTIFICATIONMESSAGE {0}", sbQuery);

                    DataSet results = new DataSet("dsCountMessagesNotificationByMessageType");
                    DataTable tbResults = TrsGenericConnectCommand1Param<DataTable, NotificationMessage>("CountMessagesNotificationByMessageType", CommandType.Text, query, CountMessagesNotificationByMessageTypeDelegate,
                        new NotificationMessage() { MessageType = type, UserName = userName });

                    // A COUNT without GROUP BY yields one row, so Rows[0] exists. Its first cell
                    // is read as a string and parsed: a count of 7 comes back as "7" and returns
                    // 7, while a value that does not parse, such as the empty string from DBNull,
                    // gives 0.
                    DataRow dtRow = tbResults.Rows[0];
                    int count;
                    count = int.TryParse(dtRow[0].ToString(), out count) ? count : 0;
                    return count;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountMessagesNotificationByMessageType threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("CountMessagesNotificationByMessageType threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Applies one status change to every message whose key is in the comma-separated keys.
        /// actionType is matched exactly and case-sensitively: "maskasread" sets IsRead to 1,
        /// "maskasunread" sets it to 0, and "deleted" sets Deleted to 1. Returns true once the
        /// helper returns; the count from the delegate is not examined.
        /// </summary>
        public bool UpdateNotificationMessages(string keys, string actionType)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateNotificationMessages");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateNotificationMessages"))
            {
                try
                {
                    string query = string.Empty;
                    // Each key is replaced by a ? placeholder, so "10,11,12" becomes "?,?,?" in
                    // the IN list, and the values are bound by the delegate. An empty piece, as in
                    // "" or "10,,12", makes string.Replace throw ArgumentException, and a null
                    // keys throws on Split. Both are wrapped below.
                    string[] arrKeys = keys.Split(',').Select(x => x.Replace(x, "?")).ToArray();
                    string paramKeys = String.Join(",", arrKeys);
                 

                    switch (actionType)
                    {
                        case "maskasread":
                            query = "Update VELVOVO_NOTIFICATIONMESSAGE set IsRead = 1  where NotificationMessageKey in (" + paramKeys + ") ";
                            break;
                        case "maskasunread":
                            query = "Update VELVOVO_NOTIFICATIONMESSAGE set IsRead = 0  where NotificationMessageKey in (" + paramKeys + ") ";
                            break;
                        case "deleted":
                            query = "Update VELVOVO_NOTIFICATIONMESSAGE set Deleted = 1  where NotificationMessageKey in (" + paramKeys + ") ";
                            break;
                        default:
                            break;
                    }

                    // The original keys string, not the placeholder list, goes to the delegate,
                    // which splits it on commas the same way.
                    TrsGenericConnectCommand1Param<int, string>("UpdateNotificationMessages",
                      CommandType.Text, query, UpdateNotificationMessagesDelegate, keys);

                    return true;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateNotificationMessages threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("UpdateNotificationMessages threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Counts a user's non-deleted messages of every type that have IsRead = 0. The single
        /// COUNT cell is parsed as in CountMessagesNotificationByMessageType, giving 0 when it does
        /// not parse.
        /// </summary>
        public int CountUnReadMessage(string userName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside CountUnReadMessage");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountUnReadMessage"))
            {
                try
                {
                    var query = @"SELECT count(NotificationMessageKey) FROM VELVOVO_NOTIFICATIONMESSAGE where Deleted = 0 and UserName = ? and IsRead = 0 ";

                    DataSet results = new DataSet("dsCountUnReadMessage");
                    DataTable tbResults = TrsGenericConnectCommand1Param<DataTable, string>("CountUnReadMessage", CommandType.Text, query, CountUnReadMessageDelegate, userName);

                    DataRow dtRow = tbResults.Rows[0];
                    int count;
                    count = int.TryParse(dtRow[0].ToString(), out count) ? count : 0;
                    return count;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountUnReadMessage threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("CountUnReadMessage threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }


        /// <summary>
        /// Lookup, update and delete by key are not provided. Each of these three methods throws
        /// NotSupportedException directly, without the logging and CustomErrorDetail wrapping used
        /// above.
        /// </summary>
        public NotificationMessage Find(Int64 param)
        {
            throw new NotSupportedException();
        }

        public Int64? Update(NotificationMessage param)
        {
            throw new NotSupportedException();
        }

        public Int64? Delete(Int64 param)
        {
            throw new NotSupportedException();
        }
    }
}
