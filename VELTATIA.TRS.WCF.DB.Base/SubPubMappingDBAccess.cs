using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

using log4net;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for velvovo_SubPubMapping rows, which link a submission, a publication or both,
    /// together with their metadata values and missing-data records. Every public method wraps
    /// database errors in a new Exception built from CustomErrorDetail.
    /// </summary>
    public class SubPubMappingDBAccess : DBAccess, ISubPubMappingDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "SUBPUBMAPPING"; }
        }

        #region Base Overridden Methods

        /// <summary>
        /// Insert delegate run by TrsGenericConnectCommand1Param against spVELVOVOSubPubMappingInsert.
        /// It returns the new mapping key from the output parameter.
        /// </summary>
        protected Nullable<long> AddNewDelegate(ITrsDbCommand insertCommand, VelvovoSubpubmapping param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    var h = new DBNullHelper();
                    // OleDb binds parameters by position, not by name, so this output parameter
                    // has to come first and the three inputs have to follow in the order the
                    // stored procedure declares them. Reordering these Add calls would silently
                    // shift every value into the wrong slot.
                    IDbDataParameter oParam = insertCommand.Parameters.Add("SubPubMappingKey", OleDbType.BigInt, 0, "SubPubMappingKey");
                    oParam.Direction = ParameterDirection.Output;
                    oParam.Value = 0;
                    insertCommand.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = h.ToDBNull(param.SubmissionKey);
                    insertCommand.Parameters.Add("PublicationKey", OleDbType.BigInt, 0, "PublicationKey").Value = h.ToDBNull(param.PublicationKey);
                    insertCommand.Parameters.Add("ParentKey", OleDbType.BigInt, 0, "ParentKey").Value = h.ToDBNull(param.ParentKey);
                    insertCommand.ExecuteNonQuery();
                    // The key the stored procedure writes into the output parameter after
                    // ExecuteNonQuery. The initial 0 set above is only what is sent in.
                    return (long?)oParam.Value;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", x);
                    // Rethrown unchanged so that AddNew's handler also logs it and wraps it in its
                    // own message.
                    throw;
                }
            }
        }

        public Nullable<Int64> AddNew(VelvovoSubpubmapping param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Nullable<Int64>, VelvovoSubpubmapping>("AddNew", CommandType.StoredProcedure, "spVELVOVOSubPubMappingInsert", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    var customError = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        #endregion

        #region Custom methods

        /// <summary>
        /// Runs a text query that takes one long key and returns the result as the only table of a
        /// new DataSet.
        /// </summary>
        protected DataSet QueryLongDataSet(long key, string funcName, string sql, TrsGenericDelegate1Param<DataTable, long> trsDelegate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryLongDataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    // The key becomes the delegate's argument and is bound to the query's one "?"
                    // marker.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, long>(funcName, CommandType.Text, sql, trsDelegate, key));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error(funcName + " threw exception: ", e);
                    var customError = new CustomErrorDetail(funcName + " threw exception", e.Message);
                    // Callers see only a plain Exception carrying ErrorString. The original
                    // exception and its stack trace survive only in the log entry above.
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs a text query with no bound values and returns the result as the only table of a new
        /// DataSet.
        /// </summary>
        protected DataSet QueryDataSet(string funcName, string sql, TrsGenericDelegate1Param<DataTable, string> trsDelegate)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryDataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    // The delegate always receives the fixed string "velvovo_subpubmapping", whatever
                    // funcName is. The SQL given here has no "?" marker.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(funcName, CommandType.Text, sql, trsDelegate, "velvovo_subpubmapping"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error(funcName + " threw exception: ", e);
                    var customError = new CustomErrorDetail(funcName + " threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        #region GetActiveSubPubMetadatasForPublication

        /// <summary>
        /// Binds one BigInt and loads the whole reader into a table named "velvovo_subpubmapping". The
        /// three sibling delegates differ only in which key they bind.
        /// </summary>
        private DataTable GetActiveSubPubMetadatasForPublicationDelegate(ITrsDbCommand cmd, Int64 publicationKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetActiveSubPubMetadatasForPublicationDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetActiveSubPubMetadatasForPublicationDelegate"))
            {
                try
                {
                    // The parameter name does not matter here. OleDb text commands fill "?"
                    // markers by position, so this single value binds to the only marker,
                    // "subpub.PublicationKey = ?".
                    cmd.Parameters.Add("GetActiveSubPubMetadatasForPublicationDelegate", OleDbType.BigInt, 0, "PublicationKey").Value = publicationKey;
                    IDataReader reader = cmd.ExecuteReader();

                    DataTable table = new DataTable("velvovo_subpubmapping");
                    table.Load(reader);

                    return table;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetActiveSubPubMetadatasForPublicationDelegate threw exception: ", x);
                    throw;
                }
            }
        }

        #endregion

        #region GetActiveSubPubMetadatasForApplication

        private DataTable GetActiveSubPubMetadatasForApplicationDelegate(ITrsDbCommand cmd, Int64 applicationKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetActiveSubPubMetadatasForApplicationDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetActiveSubPubMetadatasForApplicationDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("ApplicationKey", OleDbType.BigInt, 0, "ApplicationKey").Value = applicationKey;
                    IDataReader reader = cmd.ExecuteReader();

                    DataTable table = new DataTable("velvovo_subpubmapping");
                    table.Load(reader);

                    return table;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetActiveSubPubMetadatasForApplicationDelegate threw exception: ", x);
                    throw;
                }
            }
        }

        #endregion

        #region GetActiveSubPubMetadatasForSubmission

        private DataTable GetActiveSubPubMetadatasForSubmissionDelegate(ITrsDbCommand cmd, Int64 submissionKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetActiveSubPubMetadatasForSubmissionDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetActiveSubPubMetadatasForSubmissionDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = submissionKey;
                    IDataReader reader = cmd.ExecuteReader();

                    DataTable table = new DataTable("velvovo_subpubmapping");
                    table.Load(reader);

                    return table;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetActiveSubPubMetadatasForSubmissionDelegate threw exception: ", x);
                    throw;
                }
            }
        }

        #endregion

        #region GetActiveSubPubMetadatasForPublication

        public System.Data.DataSet GetActiveSubPubMetadatasForPublication(Int64 publicationKey)
        {
            #region Sql

            // Rows with a null SubmissionKey are the publication-side mappings. Hidden values
            // (IsHidden <> 0) are excluded, and DISTINCT drops duplicate joined rows.
            var sql = @"
select distinct
subpub.PublicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.SubmissionKey is null
and
  mValue.IsHidden = 0
 and subpub.PublicationKey = ? ";

            #endregion

            return QueryLongDataSet(publicationKey, "GetActiveSubPubMetadatasForPublication", sql, GetActiveSubPubMetadatasForPublicationDelegate);
        }

        #endregion

        #region GetActiveSubPubMetadatasForApplication
        public DataSet GetActiveSubPubMetadatasForApplication(long applicationKey)
        {
            #region Sql

            // There is no direct application key on the mapping, so the application is reached
            // through ectd_submission. Mappings whose submission is missing or has no application
            // are dropped by the inner joins. Only rows with a null PublicationKey are used.
            var sql = @"
select distinct
app.ApplicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
join 
  ectd_submission subm
on
  subm.SubmissionKey = subpub.SubmissionKey
join 
  ectd_application app
on
  app.ApplicationKey = subm.applicationKey
where
  mValue.IsHidden = 0
and
  subpub.PublicationKey is null
 and  app.ApplicationKey = ? ";

            #endregion

            return QueryLongDataSet(applicationKey, "GetActiveSubPubMetadatasForApplication", sql, GetActiveSubPubMetadatasForApplicationDelegate);
        }
        #endregion

        #region GetActiveSubPubMetadatasForSubmission

        public DataSet GetActiveSubPubMetadatasForSubmission(long submissionKey)
        {
            #region Sql
            // Rows with a null PublicationKey are the submission-side mappings. This is the mirror
            // of the publication query.
            var sql = @"
select distinct
subpub.SubmissionKey 
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join 
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.PublicationKey is null
and
  mValue.IsHidden = 0
 and  subpub.SubmissionKey = ? ";
            #endregion

            return QueryLongDataSet(submissionKey, "GetActiveSubPubMetadatasForSubmission", sql, GetActiveSubPubMetadatasForSubmissionDelegate);
        }
        #endregion

        #region GetActiveSubPubMetadatasForAllPublication

        public DataSet GetActiveSubPubMetadatasForAllPublication()
        {
            #region Sql

            var sql = @"
select distinct
subpub.PublicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.SubmissionKey is null
and
  mValue.IsHidden = 0
";

            #endregion

            // No parameter, so the result covers every publication-side mapping with at least one
            // visible value.
            return QueryDataSet("GetActiveSubPubMetadatasForAllPublication", sql, QueryTableDelegate);
        }
        #endregion

        #region GetActiveSubPubMetadatasForAllApplication
        public DataSet GetActiveSubPubMetadatasForAllApplication()
        {
            #region Sql

            var sql = @"
select distinct
app.ApplicationKey
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
join 
  ectd_submission subm
on
  subm.SubmissionKey = subpub.SubmissionKey
join 
  ectd_application app
on
  app.ApplicationKey = subm.applicationKey
where
  mValue.IsHidden = 0
and
  subpub.PublicationKey is null
";

            #endregion

            // Unfiltered version of GetActiveSubPubMetadatasForApplication, with the same joins
            // and conditions.
            return QueryDataSet("GetActiveSubPubMetadatasForAllApplication", sql, QueryTableDelegate);
        }
        #endregion

        #region GetActiveSubPubMetadatasForAllSubmission

        public DataSet GetActiveSubPubMetadatasForAllSubmission()
        {
            #region Sql
            var sql = @"
select distinct
subpub.SubmissionKey 
, mName.MetadataNameKey
, mName.Name
, mName.ExplorerUse
, mName.SystemUse
, mValue.MetadataValueKey
, mValue.SubPubMappingKey
, mValue.Value
, mValue.HintProductKey
, mValue.HintSourceKey
, mValue.IsHidden
, mValue.LastUpdated
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join 
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey
where
  subpub.PublicationKey is null
and
  mValue.IsHidden = 0
";
            #endregion

            // Unfiltered version of GetActiveSubPubMetadatasForSubmission, with the same
            // conditions.
            return QueryDataSet("GetActiveSubPubMetadatasForAllSubmission", sql, QueryTableDelegate);
        }
        #endregion

        #region GetActiveSubPubMetadataValues

        private DataTable GetActiveSubPubMetadataValuesDelegate(ITrsDbCommand cmd, String metaDataName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetActiveSubPubMetadataValuesDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetActiveSubPubMetadataValuesDelegate"))
            {
                try
                {
                    // The name is sent as a Unicode string with a declared size of 100 and binds
                    // to the single "mname.name = ?" marker.
                    cmd.Parameters.Add("Name", OleDbType.VarWChar, 100, "Name").Value = metaDataName;
                    IDataReader reader = cmd.ExecuteReader();

                    DataTable table = new DataTable("velvovo_subpubmapping");
                    table.Load(reader);

                    return table;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetActiveSubPubMetadataValuesDelegate threw exception: ", x);
                    throw;
                }
            }
        }

        public DataSet GetActiveSubPubMetadataValues(String metaDataName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetActiveSubPubMetadataValues"))
            {
                try
                {
                    var ds = new DataSet();
                    // The name, hidden and null-value filters sit in the ON clause. With inner
                    // joins this gives the same rows as a WHERE clause. The result is one sorted
                    // column of distinct non-null values.
                    string sql = @"
select distinct(mValue.Value)
from
  velvovo_SubPubMapping subpub
join 
  velvovo_MetadataValue mValue
on
  mValue.subpubmappingkey = subpub.subpubmappingkey
join 
  velvovo_MetadataName mName
on
  mValue.MetadataNameKey = mName.MetadataNameKey and mname.name = ? and mValue.ishidden = 0 and mvalue.value is not null
order by mValue.Value
";
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetActiveSubPubMetadataValues", CommandType.Text, sql,
                                                                                        GetActiveSubPubMetadataValuesDelegate, metaDataName));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetActiveSubPubMetadataValues threw exception: ", e);
                    var customError = new CustomErrorDetail("GetActiveSubPubMetadataValues threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        #endregion

        #region GetMappedSubPubsInfo

        public DataSet GetMappedSubPubsInfo()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMappedSubPubsInfo"))
            {
                try
                {
                    var ds = new DataSet();
                    // Left outer joins keep every mapping row. applicationkey is null when the
                    // mapping has no submission, when the submission or its application is flagged
                    // deleted, or when the submission has no application.
                    string sql = @"select m.*, app.applicationkey from velvovo_subpubmapping m 
left outer join ectd_submission sub on m.submissionkey = sub.submissionkey and sub.isdeleted = 0
left outer join ectd_application  app on sub.applicationkey = app.applicationkey and app.isdeleted = 0";

                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetMappedSubPubsInfo", CommandType.Text, sql,
                                                                                        QueryTableDelegate, "velvovo_subpubmapping"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMappedSubPubsInfo threw exception: ", e);
                    var customError = new CustomErrorDetail("GetMappedSubPubsInfo threw exception", e.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        #endregion

        #endregion

        public DataTable GetMissingDataSubPubMappingByEctdName(string name)        
        {            
            if (Log.IsDebugEnabled) Log.Debug("Inside GetMissingDataSubPubMappingByEctdName");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMissingDataSubPubMappingByEctdName"))
            {
                try
                {
                    var sql = GetMissingDataSubPubMappingSql();

                    // "[ALL]" is the sentinel for no filter. A null name is not equal to it, so
                    // null takes the filtered branch and is bound as an empty string. It then
                    // matches only applications whose name equals that value.
                    if (name != "[ALL]")
                    {
                        // The base SQL ends with a space, which lets this clause be appended
                        // directly. The base has no WHERE of its own, so this is the only filter.
                        sql += "where ECTD_APPLICATION.ApplicationName = ?";

                        return TrsGenericConnectCommand1Param<DataTable, string>("GetMissingDataSubPubMappingByEctdName", CommandType.Text, sql,
                                                       GetMissingDataSubPubMappingByNameDelegate, name ?? string.Empty);
                    }

                    // The unfiltered branch runs the base SQL as is, so no value is bound.
                    return TrsGenericConnectCommand1Param<DataTable, string>("GetMissingDataSubPubMappingByEctdName", CommandType.Text, sql,
                                                   QueryTableDelegate, "SequenceMappingTable");
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMissingDataSubPubMappingByEctdName threw exception: ", x);
                    var customError = new CustomErrorDetail("GetMissingDataSubPubMappingByEctdName threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }               
        }

        public DataTable GetMissingDataSubPubMappingByPubName(string name)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetMissingDataSubPubMappingByPubName");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMissingDataSubPubMappingByPubName"))
            {
                try
                {
                    var sql = GetMissingDataSubPubMappingSql();

                    // Same "[ALL]" sentinel and null handling as
                    // GetMissingDataSubPubMappingByEctdName, filtering on publication name
                    // instead.
                    if (name != "[ALL]")
                    {
                        sql += "where IPUB_PUBLICATION.PublicationName = ?";

                        return TrsGenericConnectCommand1Param<DataTable, string>("GetMissingDataSubPubMappingByPubName", CommandType.Text, sql,
                                                       GetMissingDataSubPubMappingByNameDelegate, name ?? string.Empty);
                    }

                    return TrsGenericConnectCommand1Param<DataTable, string>("GetMissingDataSubPubMappingByPubName", CommandType.Text, sql,
                                                   QueryTableDelegate, "SequenceMappingTable");
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMissingDataSubPubMappingByPubName threw exception: ", x);
                    var customError = new CustomErrorDetail("GetMissingDataSubPubMappingByPubName threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Shared by both missing-data lookups. It binds the one name value to the appended "= ?"
        /// marker.
        /// </summary>
        private DataTable GetMissingDataSubPubMappingByNameDelegate(ITrsDbCommand cmd, string name)
        {
            try
            {
                // Declared size 0 here, unlike the size 100 used for metadata names.
                cmd.Parameters.Add("Name", OleDbType.VarWChar, 0, "Name").Value = name;
                IDataReader reader = cmd.ExecuteReader();

                DataTable table = new DataTable("SequenceMappingTable");
                table.Load(reader);

                return table;
            }
            catch (Exception x)
            {
                if (Log.IsErrorEnabled) Log.Error("GetMissingDataSubPubMappingByNameDelegate threw exception: ", x);
                throw;
            }
        }

        private string GetMissingDataSubPubMappingSql()
        {
            StringBuilder rtn = new StringBuilder();

            // Every join is INNER, so only missing-data rows whose mapping has both a submission
            // and a publication, and whose submission has an application, come back. ParentKey is
            // selected twice. The trailing space must stay so a WHERE clause can be appended.
            rtn.Append(@"
			select ECTD_APPLICATION.ApplicationName, ECTD_SUBMISSION.SequenceNumber,IPUB_PUBLICATION.PublicationName,VELVOVO_SUBPUBMAPPING.ParentKey,
			VELVOVO_MISSINGDATA.NodeName, VELVOVO_MISSINGDATA.FileName, VELVOVO_SUBPUBMAPPING.ParentKey
			from VELVOVO_MISSINGDATA 
			INNER JOIN VELVOVO_SUBPUBMAPPING on VELVOVO_MISSINGDATA.SubPubKey = VELVOVO_SUBPUBMAPPING.SubPubMappingKey
			INNER JOIN ECTD_SUBMISSION on VELVOVO_SUBPUBMAPPING.SubmissionKey = ECTD_SUBMISSION.SubmissionKey  
			INNER JOIN IPUB_PUBLICATION on  IPUB_PUBLICATION.PublicationKey = VELVOVO_SUBPUBMAPPING.PublicationKey
			INNER JOIN ECTD_APPLICATION on ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey and ECTD_SUBMISSION.SubmissionKey = VELVOVO_SUBPUBMAPPING.SubmissionKey ");

            return rtn.ToString();
        }

        public DataTable GetAllInvolvedSubmissionsInSubPubMapping()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllInvolvedSubmissionsInSubPubMapping");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllInvolvedSubmissionsInSubPubMapping"))
            {
                try
                {
                    var sql = GetAllInvolvedSubmissionsInSubPubMappingSql();
                        
                    // Returns the bare DataTable rather than a DataSet, like the missing-data
                    // lookups.
                    return TrsGenericConnectCommand1Param<DataTable, string>("GetAllInvolvedSubmissionsInSubPubMappingSql", CommandType.Text, sql,
                                                   QueryTableDelegate, "SequenceMappingTable");
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllInvolvedSubmissionsInSubPubMapping threw exception: ", x);
                    var customError = new CustomErrorDetail("GetAllInvolvedSubmissionsInSubPubMapping threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        private string GetAllInvolvedSubmissionsInSubPubMappingSql()
        {
            StringBuilder rtn = new StringBuilder();

            // Inner joins limit this to mappings that carry both a SubmissionKey and a
            // PublicationKey. Publication-only and submission-only mappings are not listed.
            rtn.Append(@"
			select ECTD_APPLICATION.ApplicationName, ECTD_SUBMISSION.SequenceNumber,IPUB_PUBLICATION.PublicationName,VELVOVO_SUBPUBMAPPING.ParentKey   
			from VELVOVO_SUBPUBMAPPING 
			INNER JOIN ECTD_SUBMISSION on ECTD_SUBMISSION.SubmissionKey = VELVOVO_SUBPUBMAPPING.SubmissionKey 
			INNER JOIN IPUB_PUBLICATION on  IPUB_PUBLICATION.PublicationKey = VELVOVO_SUBPUBMAPPING.PublicationKey 
			INNER JOIN ECTD_APPLICATION on ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey and ECTD_SUBMISSION.SubmissionKey = VELVOVO_SUBPUBMAPPING.SubmissionKey ");

            return rtn.ToString();
        }
        
    }
}
