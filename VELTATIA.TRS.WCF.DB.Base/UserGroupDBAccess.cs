using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class UserGroupDBAccess : DBAccess, IUserGroupDBAccess
    {
        #region TRS GENERIC DELEGATE METHODS

        /// <summary>
        /// These are the Type values that separate user rows from group rows in velvovo_usergroup;
        /// nearly every query here filters on one of them.
        /// </summary>
        protected Int32 UserType = Convert.ToInt32(ObjectType.TRS_CLASS_USER);
        protected Int32 GroupType = Convert.ToInt32(ObjectType.TRS_CLASS_USERGROUP);

        public override string Name
        {
            get
            {
                return "USER";
            }
        }

        /// <summary>
        /// Runs spVELVOVOUserGroupInsert without the Domain column, which AddNew writes afterwards with
        /// its own statement. A null password or null first name, middle initial, last name or
        /// e-mail is sent as an empty string; UserName and Description are sent as given.
        /// </summary>
        protected long? AddNewDelegate(
            ITrsDbCommand insertCommand,
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    IDbDataParameter outputParameter = insertCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey");
                    outputParameter.Direction = ParameterDirection.Output;
                    outputParameter.Value = 0;
                    insertCommand.Parameters.Add("Type", OleDbType.BigInt, 0, "Type").Value = param.Type;
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    insertCommand.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    AssignValue(insertCommand.Parameters.Add("IsSystem", OleDbType.Integer, 0, "IsSystem"), param.IsSystem, 0);
                    insertCommand.Parameters.Add("EncryptedPassword", OleDbType.VarWChar, 2000, "EncryptedPassword").Value = param.EncryptedPassword == null ? "" : param.EncryptedPassword;
                    insertCommand.Parameters.Add("Status", OleDbType.BigInt, 0, "Status").Value = param.Status;
                    insertCommand.Parameters.Add("FirstName", OleDbType.VarWChar, 50, "FirstName").Value = param.FirstName == null ? "" : param.FirstName;
                    insertCommand.Parameters.Add("MiddleInitial", OleDbType.VarWChar, 10, "MiddleInitial").Value = param.MiddleInitial == null ? "" : param.MiddleInitial;
                    insertCommand.Parameters.Add("LastName", OleDbType.VarWChar, 50, "LastName").Value = param.LastName == null ? "" : param.LastName;
                    insertCommand.Parameters.Add("Email", OleDbType.VarWChar, 50, "Email").Value = param.Email == null ? "" : param.Email;

                    AssignValue(insertCommand.Parameters.Add("UserCategory", OleDbType.TinyInt, 0, "UserCategory"), param.UserCategory, 0);

                    insertCommand.ExecuteNonQuery();

                    // This is the key that the procedure writes into the output parameter. AddNew
                    // treats null or a value not above zero as no row created.
                    return (long?)outputParameter.Value;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long? AddNew(
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    long? newInsertedUser = this.TrsGenericConnectCommand1Param(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.StoredProcedure,
                        "spVELVOVOUserGroupInsert",
                        AddNewDelegate,
                        param);

                    // Retrieve the newly inserted user key 
                    if (newInsertedUser != null && newInsertedUser > 0)
                    {
                        // This step is reached only when the procedure returned a positive key; a
                        // null or non-positive key skips the domain write and is returned
                        // unchanged. For SSO users the column receives the profile string built
                        // from SsoProfile and FederatedUser rather than param.Domain.
                        string domain = param.Domain;
                        if (param.UserCategory == (int)VELTATIA.TRS.Common.Configuration.Enum.UserCategory.SSO)
                        {
                            domain = new SsoUserProfileHelper(param.SsoProfile, param.FederatedUser).ToString();
                        }

                        // For SQL Server, no domain update is needed when there is no domain
                        if (GetDbProvider() == DbProvider.SQLSERVER && domain == null)
                            return newInsertedUser;

                        // Update "Domain" column separately as it is NTEXT in SQL Server (SP wouldn't able to handle NTEXT column)
                        string q = "update velvovo_usergroup set domain=? where userkey = ?";

                        // This object carries only Domain and UserKey. Its UserCategory is left
                        // unset, so UpdateUserDomainDelegate takes Domain as given instead of
                        // building the SSO string a second time.
                        VelvovoUsergroup newUser = new VelvovoUsergroup
                        {
                            Domain = domain,
                            UserKey = newInsertedUser.Value,
                        };

                        // Execute new cmd
                        this.TrsGenericConnectCommand1Param<long?, VelvovoUsergroup>(
                            MethodBase.GetCurrentMethod().Name,
                            CommandType.Text,
                            q,
                            UpdateUserDomainDelegate,
                            newUser);
                    }

                    return newInsertedUser;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    // Callers receive a new Exception that carries only the formatted message. The
                    // original exception and its stack trace appear only in the log; every public
                    // method here follows this pattern.
                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        // Update user domain only
        protected long? UpdateUserDomainDelegate(
            ITrsDbCommand updateCommand,
            VelvovoUsergroup param
            )
        {
            // Writes only the Domain column for one key. When UserCategory is SSO, the value is
            // rebuilt from SsoProfile and FederatedUser, so both must be set on param in that
            // case.
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string domain = param.Domain;
                    if (param.UserCategory == (int)VELTATIA.TRS.Common.Configuration.Enum.UserCategory.SSO)
                    {
                        domain = new SsoUserProfileHelper(param.SsoProfile, param.FederatedUser).ToString();
                    }

                    updateCommand.Parameters.Add("Domain", OleDbType.VarWChar, 100, "Domain").Value = domain;
                    updateCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;

                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        /// <summary>
        /// Passes only the key, so spVELVOVOUserGroupDelete decides which rows are touched. The return
        /// value is the affected row count reported by ExecuteNonQuery.
        /// </summary>
        protected long? DeleteDelegate(
            ITrsDbCommand deleteCommand,
            long param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    deleteCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param;

                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        public long? Delete(long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    return this.TrsGenericConnectCommand1Param(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.StoredProcedure,
                        "spVELVOVOUserGroupDelete",
                        DeleteDelegate,
                        param);
                }

                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the user columns for Update. For SSO users, Domain is rebuilt from SsoProfile and
        /// FederatedUser, because ReaderToList cleared it; other users keep param.Domain. Unlike
        /// AddNew, null strings are passed on unchanged.
        /// </summary>
        protected long? UpdateDelegate(
            ITrsDbCommand updateCommand,
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string domain = param.Domain;
                    if (param.UserCategory == (int)VELTATIA.TRS.Common.Configuration.Enum.UserCategory.SSO)
                    {
                        domain = new SsoUserProfileHelper(param.SsoProfile, param.FederatedUser).ToString();
                    }

                    // Values are added in the same order as the '?' markers in the statements that
                    // Update builds: name, description, system flag, password, status, first name,
                    // domain, middle initial, last name, e-mail, category, last logon (when
                    // present), password change date, MFA key, and finally the key. If the
                    // LastLogonDate condition below differs from the one in Update, the number of
                    // values no longer matches the number of markers.
                    updateCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    updateCommand.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    AssignValue(updateCommand.Parameters.Add("IsSystem", OleDbType.Integer, 0, "IsSystem"), param.IsSystem, 0);
                    updateCommand.Parameters.Add("EncryptedPassword", OleDbType.VarWChar, 2000, "EncryptedPassword").Value = param.EncryptedPassword;
                    updateCommand.Parameters.Add("Status", OleDbType.BigInt, 0, "Status").Value = param.Status;
                    updateCommand.Parameters.Add("FirstName", OleDbType.VarWChar, 50, "FirstName").Value = param.FirstName;
                    updateCommand.Parameters.Add("Domain", OleDbType.VarWChar, 100, "Domain").Value = domain;
                    updateCommand.Parameters.Add("MiddleInitial", OleDbType.VarWChar, 10, "MiddleInitial").Value = param.MiddleInitial;
                    updateCommand.Parameters.Add("LastName", OleDbType.VarWChar, 50, "LastName").Value = param.LastName;
                    updateCommand.Parameters.Add("Email", OleDbType.VarWChar, 50, "Email").Value = param.Email;

                    AssignValue(updateCommand.Parameters.Add("UserCategory", OleDbType.TinyInt, 0, "UserCategory"), param.UserCategory, 0);

                    // For SQL Server only, skip if LastLogonDate == NULL
                    if (param.LastLogOnDate == null && GetDbProvider() == DbProvider.SQLSERVER)
                    {
                        // DO NOT update LastLogonDate column
                    }
                    else
                    {
                        // Added only when the statement built by Update contains lastlogondate;
                        // this test mirrors the one there.
                        updateCommand.Parameters.Add("LastLogonDate", OleDbType.Date, 0, "LastLogonDate").Value = param.LastLogOnDate;
                    }
                    updateCommand.Parameters.Add("PasswordChangeDate", OleDbType.Date, 0, "PasswordChangeDate").Value = param.PasswordChangeDate;//Add new field for password chage track
                    updateCommand.Parameters.Add("MFASecretKey", OleDbType.VarWChar, 0, "MFASecretKey").Value = param.MFASecretKey;

                    updateCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;

                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        /// <summary>
        /// A group row updates only these five values, in the order of the group statement in
        /// Update.
        /// </summary>
        private long? UpdateGroupDelegate(
            ITrsDbCommand updateCommand,
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    updateCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    updateCommand.Parameters.Add("Description", OleDbType.VarWChar, 200, "Description").Value = param.Description;
                    AssignValue(updateCommand.Parameters.Add("IsSystem", OleDbType.Integer, 0, "IsSystem"), param.IsSystem, 0);
                    updateCommand.Parameters.Add("Status", OleDbType.BigInt, 0, "Status").Value = param.Status;
                    updateCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;

                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        public long? Update(
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Empty;
                    // Users get the full column set, including password and MFA key. Groups get
                    // only name, description, system flag and status.
                    if (param.Type == UserType)
                    {

                        // On SQL Server, a null LastLogOnDate leaves the lastlogondate column as
                        // it is. This variant omits the column, and UpdateDelegate skips the
                        // matching value under the same test. Other providers always write the
                        // column, even when the value is null.
                        if (param.LastLogOnDate == null && GetDbProvider() == DbProvider.SQLSERVER)
                        {
                            q = String.Format("update velvovo_usergroup set username=?,description=?,issystem=?,encryptedpassword = ?,status=?,firstname=?,domain=?,middleinitial=?,lastname=?,email=?,usercategory=?, passwordchangedate=?, mfasecretkey=? where userkey = ? ",
                                   param);

                            return this.TrsGenericConnectCommand1Param<long?, VelvovoUsergroup>(
                            MethodBase.GetCurrentMethod().Name,
                            CommandType.Text,
                            q,
                            UpdateDelegate,
                            param);
                        }

                        q = String.Format("update velvovo_usergroup set username=?,description=?,issystem=?,encryptedpassword = ?,status=?,firstname=?,domain=?,middleinitial=?,lastname=?,email=?,usercategory=?, lastlogondate = ?, passwordchangedate=?, mfasecretkey=? where userkey = ? ",
                           param);

                        return this.TrsGenericConnectCommand1Param<long?, VelvovoUsergroup>(
                            MethodBase.GetCurrentMethod().Name,
                            CommandType.Text,
                            q,
                            UpdateDelegate,
                            param);
                    }
                    else if (param.Type == GroupType)
                    {
                        q = "update velvovo_usergroup set username=?,description=?,issystem=?,status=? where userkey = ? ";

                        return this.TrsGenericConnectCommand1Param<long?, VelvovoUsergroup>(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        q,
                        UpdateGroupDelegate,
                        param);
                    }

                    // Type matched neither UserType nor GroupType, so no statement runs and the
                    // caller receives null.
                    return null;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected bool UpdatePasswordDelegate(
            ITrsDbCommand updateCommand,
            VelvovoUsergroup param
            )
        {
            // CommandText is set here because UpdatePassword passes an empty statement. A failing
            // statement is logged and reported as false rather than thrown.
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdatePassword"))
            {
                try
                {
                    //PostgreSql, space is not allow before '?'
                    //SQl ,space is allowed
                    if (GetDbProvider() == DbProvider.POSTGRES)
                    {
                        updateCommand.CommandText = "update velvovo_usergroup set encryptedpassword = ?, passwordchangedate=to_date(?,'mm-dd-yyyy hh24:mi:ss') where userkey = ? ";
                    }
                    else
                    {
                        updateCommand.CommandText = "update velvovo_usergroup set encryptedpassword = ?, passwordchangedate=? where userkey = ? ";
                    }
                    updateCommand.Parameters.Add("EncryptedPassword", OleDbType.VarWChar, 2000, "EncryptedPassword").Value = param.EncryptedPassword;
                    if (GetDbProvider() == DbProvider.POSTGRES)
                    {
                        // PostgreSQL receives the change date as text and converts it with to_date
                        // inside the statement, while other providers get a Date value.
                        // PasswordChangeDate must have a value here, since .Value is read without
                        // a check.
                        updateCommand.Parameters.Add("PasswordChangeDate", OleDbType.VarWChar, 200, "PasswordChangeDate").Value = param.PasswordChangeDate.Value.ToString("MM/dd/yyyy hh:mm:ss");
                    }
                    else
                    {
                        updateCommand.Parameters.Add("PasswordChangeDate", OleDbType.Date, 0, "PasswordChangeDate").Value = param.PasswordChangeDate;
                    }

                    updateCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;

                    updateCommand.ExecuteReader();

                    return true;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("UpdatePassword threw exception: ", e);
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Updates the password.
        /// </summary>
        /// <param name="userkey">The userkey.</param>
        /// <param name="newPassword">The new password.</param>
        public void UpdatePassword(
            long userkey,
            string newPassword
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update new password"))
            {
                // and update password change date
                try
                {
                    // Only UserKey, the password value and the change date are set. newPassword is
                    // stored in encryptedpassword exactly as passed; nothing here transforms it.
                    VelvovoUsergroup newUserObject = new VelvovoUsergroup();

                    newUserObject.UserKey = userkey;
                    newUserObject.EncryptedPassword = newPassword;

                    // The change date is taken from the server's local clock.
                    newUserObject.PasswordChangeDate = DateTime.Now;

                    bool updated = this.TrsGenericConnectCommand1Param<bool, VelvovoUsergroup>(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        String.Empty,
                        UpdatePasswordDelegate,
                        newUserObject
                        );

                    if (!updated)
                        throw new Exception("Password update failed");
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected IList<VelvovoUsergroup> FindDelegate(
            ITrsDbCommand cmd
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        protected IList<VelvovoUsergroup> FindDelegate(
            ITrsDbCommand cmd,
            string name
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    cmd.Parameters.Add("@UserName", OleDbType.VarChar, 100, "UserName").Value = name;

                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        protected IList<VelvovoUsergroup> FindSsoDelegate(
            ITrsDbCommand cmd,
            string name
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = name.ToLower();
                    // The second value matches rows whose stored Domain ends in a newline followed
                    // by the name, i.e. whose federated-user part equals it. For example, name
                    // "Alice" becomes the LIKE pattern "%\nalice". Both values are lowercased here
                    // because the statement in FindSsoUserByName lowercases only the columns.
                    cmd.Parameters.Add("Domain", OleDbType.VarWChar, 2000, "Domain").Value = ("%\n" + name).ToLower();

                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        protected VelvovoUsergroup FindOneUserGroup(
            string sql,
            string name
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    var results = this.TrsGenericConnectCommand1Param(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        sql,
                        FindDelegate,
                        name);
                    // Several matching rows do not cause an error here; the last row returned is
                    // used.
                    return results == null ? null : results.LastOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected VelvovoUsergroup FindOneUserGroup(
            string sql
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    var results = this.TrsGenericConnectCommand(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        sql,
                        FindDelegate);
                    // SingleOrDefault throws when the statement returns more than one row, and
                    // that error is rethrown below as a wrapped Exception. A null result from
                    // ReaderToList means no row was found.
                    return results == null ? null : results.SingleOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected IList<VelvovoUsergroup> FindListUserGroup(
            string sql
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    return this.TrsGenericConnectCommand(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        sql,
                        FindDelegate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Looks up a user by name, ignoring case. With includeDeletedUser, the IsDeleted filter is
        /// dropped, so a deleted user and a live user with the same name can both match; the last
        /// row wins.
        /// </summary>
        public VelvovoUsergroup FindUserByName(
            string name,
            bool includeDeletedUser = false
            )
        {
            var sql =
                String.Format("select * from velvovo_usergroup where lower(UserName)=lower(?) and IsDeleted = 0 and type = {0}", UserType);

            if (includeDeletedUser)
            {
                sql =
                    String.Format("select * from velvovo_usergroup where lower(UserName)=lower(?) and type = {0}", UserType);
            }

            return FindOneUserGroup(sql, name);
        }

        public VelvovoUsergroup FindSsoUserByName(
            string name
            )
        {
            // A null or empty name returns null before any query runs; FindSsoDelegate would
            // otherwise call ToLower on it.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // An SSO user is matched either by its account name or by the federated user stored in
            // Domain, and both comparisons ignore case. If several rows match, the last one
            // returned is used.
            var sql = String.Format("select * from velvovo_usergroup where (lower(UserName)=? or lower(Domain) like ?) and IsDeleted = 0 and type = {0} and UserCategory = {1}", UserType, ((int)VelvovoUsergroup.UserCategories.SsoUser));

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    var results = this.TrsGenericConnectCommand1Param(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        sql,
                        FindSsoDelegate,
                        name);
                    return results == null ? null : results.LastOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected bool RestoreDelegate(
            ITrsDbCommand updateCommand,
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "RestoreDeleteUser"))
            {
                try
                {
                    // The update matches by name, ignoring case, with no type or IsDeleted filter.
                    // Every row with that name, user or group, therefore receives the IsDeleted
                    // value from param, which is 0 when called from RestoreDeletedUser.
                    updateCommand.CommandText = "update velvovo_usergroup set IsDeleted = ? where lower(UserName)=lower(?)";

                    updateCommand.Parameters.Add("IsDeleted", OleDbType.BigInt, 0, "IsDeleted").Value = param.IsDeleted;
                    updateCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;

                    updateCommand.ExecuteReader();

                    return true;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);
                    }

                    return false;
                }
            }
        }

        protected bool RestoreByIdDelegate(
            ITrsDbCommand updateCommand,
            VelvovoUsergroup param
            )
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "RestoreDeleteUser"))
            {
                try
                {
                    // The update matches a single key with no type filter, so groups can be
                    // restored this way too.
                    updateCommand.CommandText = "update velvovo_usergroup set IsDeleted = ? where userkey = ?";

                    updateCommand.Parameters.Add("IsDeleted", OleDbType.BigInt, 0, "IsDeleted").Value = param.IsDeleted;
                    updateCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;

                    updateCommand.ExecuteReader();

                    return true;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Clears the deleted flag by name; RestoreDelegate decides which rows this affects. An
        /// error from the update statement itself is logged and absorbed inside the delegate.
        /// </summary>
        public void RestoreDeletedUser(string name)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Restore"))
            {
                try
                {
                    VelvovoUsergroup newUserObject = new VelvovoUsergroup();

                    newUserObject.UserName = name;
                    newUserObject.IsDeleted = 0;

                    this.TrsGenericConnectCommand1Param(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        String.Empty,
                        RestoreDelegate,
                        newUserObject
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public void RestoreDeletedUserById(long userKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Restore"))
            {
                try
                {
                    VelvovoUsergroup newUserObject = new VelvovoUsergroup();

                    newUserObject.UserKey = userKey;
                    newUserObject.IsDeleted = 0;

                    this.TrsGenericConnectCommand1Param(
                        MethodBase.GetCurrentMethod().Name,
                        CommandType.Text,
                        String.Empty,
                        RestoreByIdDelegate,
                        newUserObject
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public VelvovoUsergroup FindDeletedUserByName(string name)
        {
            var sql = String.Format("select * from velvovo_usergroup where lower(UserName)=lower(?) and IsDeleted = 1 and type = {0}", UserType);
            return FindOneUserGroup(sql, name);
        }

        /// <summary>
        /// E-mail is compared ignoring case, and only live user rows are searched; if several share
        /// the address, the last row wins.
        /// </summary>
        public VelvovoUsergroup FindUserByEmail(string email)
        {
            var sql = String.Format("select * from velvovo_usergroup where lower(Email)=lower(?) and IsDeleted = 0 and type = {0}", UserType);
            return FindOneUserGroup(sql, email);
        }

        public VelvovoUsergroup FindUserById(long id)
        {
            return FindOneUserGroup(String.Format("select * from velvovo_usergroup where UserKey={0} and IsDeleted = 0 and type = {1}", id, UserType));
        }

        /// <summary>
        /// Users and groups both match here, because there is no type filter.
        /// </summary>
        public VelvovoUsergroup FindUserGroupById(long id)
        {
            return FindOneUserGroup(String.Format("select * from velvovo_usergroup where UserKey={0} and IsDeleted = 0", id));
        }

        public VelvovoUsergroup FindDeletedUserGroupById(long id)
        {
            return FindOneUserGroup(String.Format("select * from velvovo_usergroup where UserKey={0} and IsDeleted = 1", id));
        }

        /// <summary>
        /// There is no IsDeleted or type filter, so any row with this key is returned.
        /// </summary>
        public VelvovoUsergroup GetUserName(long id)
        {
            return FindOneUserGroup(string.Format("SELECT * FROM VELVOVO_USERGROUP WHERE USERKEY = {0}", id));
        }

        /// <summary>
        /// Results are sorted by lowercased name. Null is returned when nothing matches.
        /// </summary>
        public IList<VelvovoUsergroup> FindAllUsers(bool includeDeletedUser = false)
        {
            var sql = String.Format("select * from velvovo_usergroup where IsDeleted = 0 and type = {0} order by lower(UserName)", UserType);
            if (includeDeletedUser)
            {
                sql = String.Format("select * from velvovo_usergroup where type = {0} order by lower(UserName)", UserType);
            }

            return FindListUserGroup(sql);
        }

        public IList<VelvovoUsergroup> FindAllDeletedUsers()
        {
            var sql = String.Format("select * from velvovo_usergroup where IsDeleted = 1 and type = {0} order by lower(UserName)", UserType);
            return FindListUserGroup(sql);
        }

        public VelvovoUsergroup FindGroupByName(string name)
        {
            return FindOneUserGroup(String.Format("select * from velvovo_usergroup where lower(UserName)=lower(?) and IsDeleted = 0 and type = {0}", GroupType), name);
        }

        public VelvovoUsergroup FindGroupById(long id)
        {
            return FindOneUserGroup(String.Format("select * from velvovo_usergroup where UserKey={0} and IsDeleted = 0 and type = {1}", id, GroupType));
        }

        public IList<VelvovoUsergroup> FindAllGroups()
        {
            return FindListUserGroup(String.Format("select * from velvovo_usergroup where IsDeleted = 0 and type = {0} order by lower(UserName)", GroupType));
        }

        /// <summary>
        /// Returns null, not an empty list, when the reader has no rows. FindOneUserGroup checks
        /// for this, but FindListUserGroup and the list lookups pass the null on to their callers.
        /// UserKey and UserName are read without a DBNull check, so both columns must hold values.
        /// Other text columns map DBNull to an empty string, and numeric or date columns map it to
        /// null.
        /// </summary>
        public IList<VelvovoUsergroup> ReaderToList(IDataReader reader)
        {
            IList<VelvovoUsergroup> results = null;
            while (reader.Read())
            {
                if (results == null) results = new List<VelvovoUsergroup>();

                var newUsergroup = new VelvovoUsergroup();

                newUsergroup.UserKey = Int64.Parse(reader["UserKey"].ToString());

                newUsergroup.Type = reader["Type"] != DBNull.Value ? Int32.Parse(reader["Type"].ToString()) : (int?)null;
                newUsergroup.UserName = (String)(reader["UserName"]);
                newUsergroup.Description = reader["Description"] == DBNull.Value ? String.Empty : (String)(reader["Description"]);
                newUsergroup.IsSystem = reader["IsSystem"] != DBNull.Value ? Int32.Parse(reader["IsSystem"].ToString()) : (int?)null;

                newUsergroup.EncryptedPassword = reader["EncryptedPassword"] != DBNull.Value ? reader["EncryptedPassword"].ToString() : String.Empty;

                newUsergroup.Status = reader["Status"] != DBNull.Value ? Int64.Parse(reader["Status"].ToString()) : (long?)null;

                newUsergroup.FirstName = reader["FirstName"] == DBNull.Value ? String.Empty : (String)(reader["FirstName"]);
                newUsergroup.MiddleInitial = reader["MiddleInitial"] == DBNull.Value ? String.Empty : (String)(reader["MiddleInitial"]);
                newUsergroup.LastName = reader["LastName"] == DBNull.Value ? String.Empty : (String)(reader["LastName"]);
                newUsergroup.Email = reader["Email"] == DBNull.Value ? String.Empty : (String)(reader["Email"]);
                // Dates are parsed from their string form with DateTime.Parse, which follows the
                // current thread culture.
                newUsergroup.LastLogOnDate = reader["LastLogonDate"] != DBNull.Value ? DateTime.Parse(reader["LastLogonDate"].ToString()) : (DateTime?)null;
                newUsergroup.PasswordChangeDate = reader["PasswordChangeDate"] != DBNull.Value ? DateTime.Parse(reader["PasswordChangeDate"].ToString()) : (DateTime?)null;

                newUsergroup.Domain = reader["Domain"] == DBNull.Value ? String.Empty : reader["Domain"].ToString();

                newUsergroup.UserCategory = reader["UserCategory"] != DBNull.Value ? Int32.Parse(reader["UserCategory"].ToString()) : (int?)null;
                
                newUsergroup.IsDeleted = reader["IsDeleted"] != DBNull.Value ? Int32.Parse(reader["IsDeleted"].ToString()) : (int?)null;

                newUsergroup.MFASecretKey = reader["MFASecretKey"] == DBNull.Value ? String.Empty : (String)(reader["MFASecretKey"]);

                // SSO accounts keep their profile and federated user together in the Domain column
                // as "profile\nuser". The pair is split back out here and Domain is then cleared,
                // so callers see an empty Domain and read SsoProfile and FederatedUser instead.
                // Update and UpdateUserDomainDelegate rebuild the column from those two fields
                // when writing.
                if (newUsergroup.UserCategory == (int)VELTATIA.TRS.Common.Configuration.Enum.UserCategory.SSO)
                {
                    var userProfile = new SsoUserProfileHelper(newUsergroup.Domain);
                    newUsergroup.SsoProfile = userProfile.SsoProfile;
                    newUsergroup.FederatedUser = userProfile.FederatedUser;
                    newUsergroup.Domain = string.Empty;
                }

                results.Add(newUsergroup);
            }
            return results;
        }

        /// <summary>
        /// Always throws. Lookups by key go through FindUserById, FindGroupById or
        /// FindUserGroupById.
        /// </summary>
        public VelvovoUsergroup Find(long param)
        {
            throw new NotSupportedException();
        }

        // Class to handle SSO profile for database
        internal class SsoUserProfileHelper
        {
            public SsoUserProfileHelper(string id, string user)
            {
                SsoProfile = id;
                FederatedUser = user;
            }

            /// <summary>
            /// Splits a stored Domain value on '\n' and accepts exactly two parts. "P1\nalice"
            /// gives SsoProfile "P1" and FederatedUser "alice". An empty string (one part) or a
            /// value with a second newline (three parts) leaves both properties null. ReaderToList
            /// maps a DBNull Domain to an empty string first, so desc is not null when called from
            /// there.
            /// </summary>
            public SsoUserProfileHelper(string desc)
            {
                string[] parts = desc.Split('\n');
                if (parts.Length == 2)
                {
                    SsoProfile = parts[0];
                    FederatedUser = parts[1];
                }
            }

            public string SsoProfile { get; set; }

            public string FederatedUser { get; set; }

            /// <summary>
            /// Produces the column form that the one-argument constructor reads back: SsoProfile
            /// "P1" with FederatedUser "alice" becomes "P1\nalice".
            /// </summary>
            public override string ToString()
            {
                return SsoProfile + "\n" + FederatedUser;
            }
        }
        #endregion

        #region IDBAccess Members
        /// <summary>
        /// param0 is an account key and must be a boxed long; the (long) cast unboxes, so a boxed
        /// int throws InvalidCastException. By default this returns the groups that list param0 as
        /// a child user in velvovo_objecttree. When param1 converts to GroupType, it returns the users
        /// listed under group param0 instead.
        /// </summary>
        public override DataTable Query2DataTable(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q =
                        "select distinct a.* from velvovo_usergroup a, velvovo_objecttree b " +
                        String.Format("where a.userkey = b.parentkey and b.childkey = {0} and ", (long)param0) +
                        String.Format("b.parenttype = {0} and b.childtype = {1}", GroupType, UserType);

                    if (Convert.ToInt32(param1) == GroupType)
                        q = "select distinct a.* from velvovo_usergroup a, velvovo_objecttree b " +
                            String.Format("where a.userkey = b.childkey and b.parentkey = {0} ", (long)param0) +
                            String.Format("and b.parenttype = {0} and b.childtype = {1}", GroupType, UserType);

                    return this.TrsGenericConnectCommand1Param(
                        "Get user from ID",
                        CommandType.Text,
                        q,
                        QueryTableDelegate,
                        "tbUserGroup");
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        /// <summary>
        /// Returns one table, tbLicense in dataset dsLicense, containing non-deleted accounts that
        /// hold a non-zero privilege on product param0 for the listed object types. param0 must be
        /// a boxed long, as in Query2DataTable, and param1 is read with Convert.ToBoolean.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    // Get privilege record for a specified list of object types
                    bool levelDepth = Convert.ToBoolean(param1);
                    string q =
                        "select distinct velvovo_usergroup.userkey, type, username, issystem, status,isdeleted, LastLogOnDate from velvovo_aclentry, velvovo_usergroup where velvovo_aclentry.userkey = velvovo_usergroup.userkey " +
                        String.Format("and objecttype in (16,3,4,101,14,102) and productkey = {0} and privilege != 0 and isdeleted = 0 ", (long)param0);

                    // Need to count recursively how many members in list of groupd that has list of users ...
                    if (levelDepth)
                    {
                        // The union adds the direct velvovo_objecttree children of each qualifying
                        // group (type = 2, Status other than 256). UNION drops rows that appear in
                        // both parts, so a user listed both directly and through a group appears
                        // once. The trailing ORDER BY sorts the combined result and exists only on
                        // this branch.
                        q += String.Format(
                            @"union 
                                       select distinct velvovo_usergroup.userkey, type, username, issystem, status, isdeleted, LastLogOnDate from velvovo_objecttree
                                       join (select distinct velvovo_aclentry.userkey from velvovo_aclentry 
                                       		join velvovo_usergroup on velvovo_usergroup.userkey = velvovo_aclentry.userkey 
                                       		where objecttype in (16,3,4,101,14,102) 
                                       		and productkey = {0}
                                       		and type = 2 
                                       		and privilege !=0 
                                       		and isdeleted = 0
                                       		and Status <> {1}) t2 on t2.UserKey = velvovo_objecttree.ParentKey
                                       join velvovo_usergroup on velvovo_usergroup.userkey = velvovo_objecttree.childkey where isdeleted = 0 order by LastLogOnDate desc",
                                (long)param0,
                                256
                                );
                    }

                    DataSet firstLevelDs = new DataSet("dsLicense");
                    DataTable dt = this.TrsGenericConnectCommand1Param
                        (
                            "Query license of a specific product",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "tbLicense"
                        );
                    firstLevelDs.Tables.Add(dt);

                    return firstLevelDs;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Inside Query2DataSet threw exception: ", e);

                    var error = new CustomErrorDetail("Inside Query2DataSet threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Builds tbPrivilege from two sets of non-deleted users. The first set has a product-level
        /// ACL entry for productId. The second set has no ACL entry of any kind for that product
        /// and is shown with privilege 0. Each row's privilege is then ORed with the product-level
        /// privileges of the groups that directly contain the user.
        /// </summary>
        public DataSet GetUserPrivileges(long productId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetUserPrivileges");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    // Get all user have same privilege on product before
                    string q = "select a.userkey, b.type, b.username, b.issystem, b.status, b.isdeleted, a.privilege, b.lastlogondate from VELVOVO_ACLENTRY a, velvovo_usergroup b " +
                               String.Format("where a.ObjectType = {0} and a.ProductKey = {1} and a.UserKey = b.UserKey and b.IsDeleted = 0 and b.Type = {2} ",
                                 Convert.ToInt32(ObjectType.TRS_CLASS_PRODUCT), productId, Convert.ToInt32(ObjectType.TRS_CLASS_USER))
                               + "union all " +
                               String.Format("select a.userkey, a.type, a.username, a.issystem, a.status, a.isdeleted, 0 as privilege, a.lastlogondate from velvovo_usergroup a where a.IsDeleted = 0 and a.UserKey not in (select distinct b.UserKey from VELVOVO_ACLENTRY b where b.ProductKey = {0}) and a.Type = {1} ORDER BY lastlogondate DESC",
                                productId, Convert.ToInt32(ObjectType.TRS_CLASS_USER));

                    DataSet privilegeDs = new DataSet("dsPrivilege");
                    DataTable dt = this.TrsGenericConnectCommand1Param
                        (
                            "Query user privilege",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "tbPrivilege"
                        );
                    privilegeDs.Tables.Add(dt);

                    // Recursively get Group privilege
                    foreach (DataRow row in privilegeDs.Tables[0].Rows)
                    {
                        // This runs one query per row. It selects groups that list the user as a
                        // direct child in velvovo_objecttree, are not deleted, have a Status other
                        // than 256, and hold a product-level entry for productId.
                        q = String.Format("select d.Privilege from VELVOVO_ACLENTRY d where d.ProductKey = {0} and d.ObjectType = {1} and d.UserKey in ", productId, Convert.ToInt32(ObjectType.TRS_CLASS_PRODUCT))
                            + String.Format("(select f.UserKey from VELVOVO_USERGROUP f where f.Status <> {0} and f.IsDeleted = 0 ", 256)
                            + "and f.UserKey in (select e.ParentKey from VELVOVO_OBJECTTREE e " +
                                String.Format("where e.ChildKey = {0} and e.ParentType = {1} and e.ChildType = {2}))", (long)Convert.ToInt64(row["userkey"]), Convert.ToInt32(ObjectType.TRS_CLASS_USERGROUP), Convert.ToInt32(ObjectType.TRS_CLASS_USER));
                        DataSet combinePrivilegeDs = new DataSet("combinePrivilegeDs");
                        DataTable dt2 = this.TrsGenericConnectCommand1Param
                            (
                                "Query combine privilege",
                                CommandType.Text,
                                q,
                                QueryTableDelegate,
                                "tbPrivilege2"
                            );
                        combinePrivilegeDs.Tables.Add(dt2);

                        // A bitwise OR merges the masks: a user at 0x1 in groups holding 0x4 and
                        // 0x2 ends at 0x7. With no qualifying group, the value stays as read. A
                        // user with several entries for the product has one row per entry, and
                        // each row is merged separately.
                        Int64 buff = Convert.ToInt64(row["privilege"]);
                        foreach (DataRow row2 in combinePrivilegeDs.Tables[0].Rows)
                        {
                            buff |= Convert.ToInt64(row2["privilege"]);
                        }
                        // The merged value is written back into the row, so the returned table
                        // holds the combined mask rather than the user's own entry.
                        row["privilege"] = buff;
                    }

                    return privilegeDs;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Inside GetUserPrivileges threw exception: ", e);

                    var error = new CustomErrorDetail("Inside GetUserPrivileges threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Only non-deleted users are counted, and the scalar result is converted to int.
        /// </summary>
        public int GetUserCount()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select count(*) from VELVOVO_USERGROUP where IsDeleted = 0 and type = {0}", UserType);
                    return Convert.ToInt32(
                        this.TrsGenericConnectCommand(
                        "GetUserCount",
                        CommandType.Text,
                        q,
                        ExecuteScalarQueryDelegate));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Only non-deleted groups are counted, and the scalar result is converted to int.
        /// </summary>
        public int GetGroupCount()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select count(*) from VELVOVO_USERGROUP where IsDeleted = 0 and type = {0}", GroupType);
                    return Convert.ToInt32(
                        this.TrsGenericConnectCommand(
                        "GetGroupCount",
                        CommandType.Text,
                        q,
                        ExecuteScalarQueryDelegate));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns live users sorted by key in a table named UserTable.
        /// </summary>
        public DataTable GetAllUsersOrderById()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllUsersOrderById");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select * from velvovo_usergroup where type = {0} and isdeleted = 0 ORDER BY UserKey", UserType);
                    return this.TrsGenericConnectCommand1Param
                        (
                            "GetAllUsersOrderById",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "UserTable"
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllUsersOrderById threw exception: ", e);

                    var error = new CustomErrorDetail("GetAllUsersOrderById threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public DataTable GetAllGroupsOrderById()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllGroupsOrderById");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select * from velvovo_usergroup where type = {0} and isdeleted = 0 ORDER BY UserKey", GroupType);
                    return this.TrsGenericConnectCommand1Param
                        (
                            "GetAllGroupsOrderById",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "UserTable"
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllGroupsOrderById threw exception: ", e);

                    var error = new CustomErrorDetail("GetAllGroupsOrderById threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected DataTable GetUserByNameForReportDelegate(ITrsDbCommand cmd, string name)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = name;

                    return QueryTableDelegate(cmd, "UserTable");
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        /// <summary>
        /// The name is lowercased here and compared with lower(UserName), so the match ignores
        /// case. A null name throws before any query runs and reaches the caller as the wrapped
        /// exception.
        /// </summary>
        public DataTable GetUserByNameForReport(string name)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetUserByNameForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select * from velvovo_usergroup where lower(UserName)= ? and IsDeleted = 0 and type = {0}", UserType);
                    return this.TrsGenericConnectCommand1Param(
                            "GetUserByNameForReport",
                            CommandType.Text,
                            q,
                            GetUserByNameForReportDelegate,
                            name.ToLower());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        protected DataTable GetGroupByNameForReportDelegate(ITrsDbCommand cmd, string name)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    cmd.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = name;

                    return QueryTableDelegate(cmd, "UserTable");
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    throw;
                }
            }
        }

        /// <summary>
        /// Applies the same case rule as GetUserByNameForReport, restricted to live group rows.
        /// </summary>
        public DataTable GetGroupByNameForReport(string name)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetGroupByNameForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select * from velvovo_usergroup where lower(UserName)= ? and IsDeleted = 0 and type = {0}", GroupType);
                    return this.TrsGenericConnectCommand1Param(
                            "GetGroupByNameForReport",
                            CommandType.Text,
                            q,
                            GetGroupByNameForReportDelegate,
                            name.ToLower());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error(MethodBase.GetCurrentMethod().Name + " threw exception: ", e);

                    var error = new CustomErrorDetail(MethodBase.GetCurrentMethod().Name + " threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deleted users are included, because there is no IsDeleted filter. UserType is a constant
        /// empty column added to the result.
        /// </summary>
        public DataTable GetAllUsersForReport()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllUsersForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select UserName, Type, '' UserType from velvovo_usergroup where type = {0} order by username", UserType);
                    return this.TrsGenericConnectCommand1Param
                        (
                            "GetAllUsersForReport",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "UserTable"
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllUsersForReport threw exception: ", e);

                    var error = new CustomErrorDetail("GetAllUsersForReport threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        public DataTable GetAllGroupsForReport()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllGroupsForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = String.Format("select UserName, Type, '' UserType from velvovo_usergroup where type = {0} order by username", GroupType);
                    return this.TrsGenericConnectCommand1Param
                        (
                            "GetAllGroupsForReport",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "UserTable"
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllGroupsForReport threw exception: ", e);

                    var error = new CustomErrorDetail("GetAllGroupsForReport threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns every row of both types, deleted ones included, ordered by type and then by
        /// name.
        /// </summary>
        public DataTable GetAllUsersAndGroupsForReport()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllUsersAndGroupsForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    string q = "select UserName, Type, '' UserType from velvovo_usergroup order by type,username";
                    return this.TrsGenericConnectCommand1Param
                        (
                            "GetAllUsersAndGroupsForReport",
                            CommandType.Text,
                            q,
                            QueryTableDelegate,
                            "UserTable"
                        );
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllUsersAndGroupsForReport threw exception: ", e);

                    var error = new CustomErrorDetail("GetAllUsersAndGroupsForReport threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion
    }
}
