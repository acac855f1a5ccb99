using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration.Assemblies;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class EctdMetaDataDBAccess : DBAccess, IEctdMetaDataDBAccess
    {
        public override string Name => "ECTDMETADATA";

        #region Delegates

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected long? AddNewDelegate(ITrsDbCommand cmd, EctdMetadata param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    IDataParameter parameter = cmd.Parameters.Add("MetaDataKey", OleDbType.BigInt, 0, "MetaDataKey");
                    parameter.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("NodeGroupKey", OleDbType.BigInt, 0, "NodeGroupKey").Value = param.NodeGroupKey;
                    cmd.Parameters.Add("MetaDataName", OleDbType.VarWChar, 100, "MetaDataName").Value = param.MetadataName;
                    cmd.Parameters.Add("MetaDataValue", OleDbType.VarWChar, 2000, "MetaDataValue").Value = param.MetadataValue;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;

                    cmd.ExecuteNonQuery();

                    return ((long?) parameter.Value);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        protected long? DeleteDelegate(ITrsDbCommand cmd, long metadataKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MetaDataKey", OleDbType.BigInt, 0, "MetaDataKey").Value = metadataKey;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        protected long? UpdateDelegate(ITrsDbCommand cmd, EctdMetadata param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MetaDataKey", OleDbType.BigInt, 0, "MetaDataKey").Value = param.MetadataKey;
                    cmd.Parameters.Add("MetaDataValue", OleDbType.VarWChar, 2000, "MetaDataValue").Value = param.MetadataValue;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        protected long UpdateHiddenFieldDelegate(ITrsDbCommand cmd, IDictionary<string, object> param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateHiddenFieldDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("IsHidden", OleDbType.Integer, 0, "IsHidden").Value = param["IsHidden"];
                    cmd.Parameters.Add("MetaDataValue", OleDbType.VarWChar, 4000, "MetaDataValue").Value = param["MetaDataValue"];

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateHiddenFieldDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        protected EctdMetadata FindDelegate(ITrsDbCommand cmd, long metadataKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MetaDataKey", OleDbType.BigInt, 0, "MetaDataKey").Value = metadataKey;

                    EctdMetadata result = null;

                    using (IDataReader dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            EctdMetadata record = new EctdMetadata();


                            record.MetadataKey = long.Parse(dataReader["MetaDataKey"].ToString());
                            record.NodeGroupKey = long.Parse(dataReader["NodeGroupKey"].ToString());
                            record.MetadataName = dataReader["MetaDataName"] == DBNull.Value ? "" : dataReader["MetaDataName"].ToString();
                            record.MetadataValue = dataReader["MetaDataValue"] == DBNull.Value ? "" : dataReader["MetaDataValue"].ToString();
                            record.SortOrder = dataReader["SortOrder"] == DBNull.Value ? default(double?) : float.Parse(dataReader["SortOrder"].ToString());
                            record.IsHidden = dataReader["IsHidden"] == DBNull.Value? default(int?) : int.Parse(dataReader["IsHidden"].ToString());
                            record.LastUpdate = dataReader["LastUpdate"] == DBNull.Value ? default(DateTime?) : (DateTime) dataReader["LastUpdate"];

                            result = record;
                            break;
                        }
                    }

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        protected IList<string> GetMetaDataListDelegate(ITrsDbCommand cmd)
        {
            IList<string> metadataList = null;

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetMetaDataListDelegate"))
            {
				try
				{
					var reader = cmd.ExecuteReader();

					var result = reader.Read();
                    if (result)
                    {
                        metadataList = new List<string>();
                    }

					while (result)
					{
						metadataList.Add(reader["metadatavalue"] as string);
					    result = reader.Read();
					}
				}
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMetaDataListDelegate threw exception: ", e);
                    metadataList = null;
                }
            }

            return metadataList;
        }

        protected DataSet QueryDelegate(ITrsDbCommand cmd, object metadataName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryDelegate"))
            {
                try
                {
                    DataSet result = new DataSet("dsMetadata");

                    cmd.Parameters.Add("MetaDataName", OleDbType.VarWChar, 100, "MetaDataName").Value = metadataName;

                    cmd.Parameters.Add("MetaDataName", OleDbType.VarWChar, 100, "MetaDataName").Value = metadataName;

                    // Retrieve data
                    DataTable dt = QueryTableDelegate(cmd, "tbMetadata");
                    result.Tables.Add(dt);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        public DataTable QueryELNERENMetaDataDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QueryELNERENMetaDataDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryELNERENMetaDataDelegate"))
            {
                try
                {
                    if (!String.IsNullOrEmpty(param[0]))
                    {
                        cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param[0];
                    }

                    if (!String.IsNullOrEmpty(param[1]))
                    {
                        cmd.Parameters.Add("Title", OleDbType.VarWChar, 200, "Title").Value = param[1];
                    }

                    DataTable dt = QueryTableDelegate(cmd, "ELNERENMetadata");

                    return dt;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryELNERENMetaDataDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        public DataTable QueryELNERENCategoryMetaDataDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QueryELNERENCategoryMetaDataDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryELNERENCategoryMetaDataDelegate"))
            {
                try
                {
                    if (!String.IsNullOrEmpty(param[0]))
                    {
                        cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param[0];
                    }


                    if (!String.IsNullOrEmpty(param[1]))
                    {
                        cmd.Parameters.Add("Title", OleDbType.VarWChar, 200, "Title").Value = param[1];
                    }

                    DataTable dt = QueryTableDelegate(cmd, "ELNERENCategoryMetadata");
                    
                    return dt;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryELNERENCategoryMetaDataDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        public DataTable QueryELNERENContentMetaDataDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QueryELNERENContentMetaDataDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryELNERENContentMetaDataDelegate"))
            {
                try
                {
                    if (!String.IsNullOrEmpty(param[0]))
                    {
                        cmd.Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName").Value = param[0];
                    }
                    
                    if (!String.IsNullOrEmpty(param[1]))
                    {
                        cmd.Parameters.Add("tbl1ELNERENTitle", OleDbType.VarWChar, 200, "ELNERENTitle").Value = param[1];
                        cmd.Parameters.Add("tbl2ELNERENTitle", OleDbType.VarWChar, 200, "ELNERENTitle").Value = param[1];
                    }

                    DataTable dt = QueryTableDelegate(cmd, "ELNERENContentMetadata");
                    
                    return dt;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryELNERENContentMetaDataDelegate threw exception: ", e);
                    throw;
                }
            }
        }
        #endregion

        #region Implementation of IEctdMetaDataDBAccess

        public EctdMetadata Find(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find(Ectd_Metadata)");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    const string query = "select * from Ectd_Metadata where MetadataKey = ?";

                    return TrsGenericConnectCommand1Param<EctdMetadata, long>("Find", CommandType.Text, query, FindDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Find threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public long? AddNew(EctdMetadata param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    const string query = "spMetadataInsert";

                    return TrsGenericConnectCommand1Param("AddNew",
                        CommandType.StoredProcedure,
                        query,
                        AddNewDelegate,
                        param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string query = "delete from ectd_metadata where metadatakey = ?";

                    return TrsGenericConnectCommand1Param("Delete", CommandType.Text, query, DeleteDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public IList<string> GetMetaDataList(string metadataName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMetaDataList"))
            {
                try
                {
                    var query = String.Format("select distinct metadatavalue, upper(metadatavalue) from ectd_metadata where metadataname = N'{0}' order by upper(metadatavalue)",
                        metadataName?.Replace("'", "''"));

                    return TrsGenericConnectCommand("GetMetaDataList", CommandType.Text, query, GetMetaDataListDelegate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMetaDataList threw exception: ", e);
                    throw;
                }
            }
        }

        public long? Update(EctdMetadata param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    const string query = "spMetadataUpdateParams";

                    return TrsGenericConnectCommand1Param("Update",
                        CommandType.StoredProcedure,
                        query,
                        UpdateDelegate,
                        param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Update threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }
        #endregion

        #region Overrides of DBAccess

        public override long UpdateObject(IDictionary<string, object> param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateObject"))
            {
                try
                {
                    const string query = "update ectd_metadata set ishidden = ? where metadatavalue = ?";

                    return TrsGenericConnectCommand1Param("UpdateObject", CommandType.Text, query, UpdateHiddenFieldDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateObject threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("UpdateObject threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public override DataSet Query1DataSet(object param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    const string query = "select x.metadatakey, x.nodegroupkey, x.metadatavalue, x.metadataname, x.sortorder, x.IsHidden  from ectd_metadata x where  metadataname  = ? and metadatakey in( select min(y.metadatakey) from ectd_metadata y where  metadataname  = ? group by y.metadatavalue )";
                    return TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, query, QueryDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }            
        }

        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    var selectParentKey = Convert.ToBoolean(param0) ? @"parentkey <> -1" : @"parentkey = -1";
                    var query = @"select * from ectd_metadata where " +
                                " nodegroupkey in ( " +
                                    "select nodegroupkey from ectd_nodegroup where isdeleted = 0 and " + selectParentKey + " and " +
                                    string.Format("submissionkey in (select submissionkey from ectd_submission where isdeleted = 0 and applicationkey = {0}))", Convert.ToInt64(param1));

                    var result = new DataSet("ectd_metadata");
                    var metadataTable = this.TrsGenericConnectCommand1Param<DataTable, string>("Query2DataSet", CommandType.Text, query, this.QueryTableDelegate, "ectd_metadata");
                    result.Tables.Add(metadataTable);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public int GetFirstSequenceNumber(IEnumerable<long> submissionKeys, string sequenceNumberMDName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetFirstSequenceNumber");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetFirstSequenceNumber"))
            {
                try
                {
                    var subKeys = string.Join(@",", submissionKeys);
                    var subkeyForPriSub = string.Join(@",", submissionKeys.Select(t => string.Format(@"'{0}'", t)));
                    var firstSeqNum = -1;

                    var query = @"SELECT MIN(CAST(ecMd.MetadataValue AS INT)) AS FirstSequenceNumber FROM ECTD_NODEGROUP ecNG " +
                                @"INNER JOIN ECTD_METADATA ecMd ON ecNG.NodeGroupKey = ecMd.NodeGroupKey " +
                                @"INNER JOIN ECTD_METADATA ecMd1 ON ecNG.NodeGroupKey = ecMd1.NodeGroupKey " +
                                @"WHERE ecNG.SubmissionKey IN (" + subKeys + @") AND ecNG.IsDeleted = 0 " +
                                @"AND ecMd.MetadataName = '" + sequenceNumberMDName?.Replace("'", "''") + @"' " +
                                @"AND ecMd1.MetadataName = 'Submission Key' " +
                                @"AND ecMd1.MetadataValue IN (" + subkeyForPriSub + @")";

                    var result = this.TrsGenericConnectCommand(@"GetFirstSequenceNumber", CommandType.Text, query, ExecuteScalarQueryDelegate);
                    if (result != null && result != DBNull.Value)
                    {
                        firstSeqNum = Convert.ToInt32(result);
                    }

                    return firstSeqNum;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetFirstSequenceNumber threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail(@"GetFirstSequenceNumber threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }

        }

        [Obsolete]
        public override ArrayList Query2ArrayList(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2ArrayList");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2ArrayList"))
            {
                try
                {
                    var query = string.Format(@"SELECT MetadataValue FROM ECTD_METADATA WHERE NodeGroupKey IN ({0}) AND MetadataName = '{1}'", ToKeyList(param0), Convert.ToString(param1).Replace("'", "''"));
                    var dtAppNumbers = TrsGenericConnectCommand1Param("Query2ArrayList", CommandType.Text, query, QueryTableDelegate, "tbAppNumbers");
                    var resultLst = new ArrayList();
                    resultLst.AddRange(dtAppNumbers?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => t[0].ToString()).ToList());
                    return resultLst;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2ArrayList threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Query2ArrayList threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public override DataSet Execute2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2DataSet"))
            {
                try
                {
                    var getDbProvider = this.GetDbProvider();
                    var castRequired = string.Empty;
                    if (getDbProvider == DbProvider.PostgreSQL)
                    {
                        //Condition added for postgreSQL
                        castRequired = @"CAST(submissionkey as character varying) ";
                    }
                    else
                    {
                        castRequired = "submissionkey";
                    }
                    var applicationKey = Convert.ToInt64(param0);
                    var templateNodeId = string.Format("{0}", param1);
                    var condition = StringHelper.IsNullOrEmpty(templateNodeId, true) ? @" and (parenttemplatenodeid is null or parenttemplatenodeid='') " : @" and parenttemplatenodeid='" + templateNodeId.Replace("'", "''") + @"' ";
                    var queryMetadataByApplicationKey = @"select MetaDataKey,MetaDataName,MetaDataValue,SortOrder,IsHidden,Nodegroupkey from ectd_metadata where " +
                                                        "nodegroupkey in (" +
                                                        "select nodegroupkey from ectd_nodegroup where isdeleted = 0 " + condition + " and " +
                                                        string.Format("submissionkey in (select submissionkey from ectd_submission where isdeleted = 0 and applicationkey = {0})) ", applicationKey) +
                                        @"UNION 
								select MetaDataKey,MetaDataName,MetaDataValue,SortOrder,IsHidden,Nodegroupkey from ectd_metadata where nodegroupkey in (select nodegroupkey from ectd_nodegroup where isdeleted = 0 " + condition + " and " + castRequired + @" in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
														INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
														INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
														INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
															WHERE ecT.TemplateName = 'us-admin-primary' " +
                                                            string.Format(@"AND nonPriS.ApplicationKey = {0} ", applicationKey) +
                                                            @"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																AND nonPriM.MetadataName = 'Primary Submission Key'))";

                    var result = new DataSet("ectd_metadata");
                    var metadataTable = this.TrsGenericConnectCommand1Param<DataTable, string>("Execute2DataSet", CommandType.Text, queryMetadataByApplicationKey, this.QueryTableDelegate, "ectd_metadata");
                    result.Tables.Add(metadataTable);
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2DataSet threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Execute2DataSet threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public DataSet GetMetadatas(long applicationId, string templateNodeId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetMetadatas");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMetadatas"))
            {
                try
                {
                    var getDbProvider = this.GetDbProvider();
                    var castRequired = string.Empty;
                    if (getDbProvider == DbProvider.PostgreSQL)
                    {
                        //Condition added for postgreSQL
                        castRequired = @"CAST(submissionkey as character varying)";
                    }
                    else
                    {
                        castRequired = "submissionkey";
                    }

                    var condition = StringHelper.IsNullOrEmpty(templateNodeId, true) ? @" and (templatenodeid is null or templatenodeid='') " : @" and templatenodeid='" + templateNodeId.Replace("'", "''") + @"' ";
                    var queryMetadataByApplicationKey = @"select MetaDataKey, MetaDataName, MetaDataValue, SortOrder, IsHidden, Nodegroupkey from ectd_metadata where nodegroupkey in (select nodegroupkey from ectd_foldernode where isdeleted = 0 " + condition + @" and " +
                                                        string.Format("submissionKey in(select submissionkey from ectd_submission where isdeleted = 0 and applicationkey = {0})) ", applicationId) +
                                                        @"UNION 
								select MetaDataKey,MetaDataName,MetaDataValue,SortOrder,IsHidden,Nodegroupkey from ectd_metadata where nodegroupkey in (select nodegroupkey from ectd_foldernode where isdeleted = 0 " + condition + " and " + castRequired + @" in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
														INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
														INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
														INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
															WHERE ecT.TemplateName = 'us-admin-primary' " +
                                                            string.Format(@"AND nonPriS.ApplicationKey = {0} ", applicationId) +
                                                            @"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																AND nonPriM.MetadataName = 'Primary Submission Key'))";

                    var result = new DataSet("ectd_metadata");
                    var metadataTable = this.TrsGenericConnectCommand1Param<DataTable, string>("GetMetadatas", CommandType.Text, queryMetadataByApplicationKey, this.QueryTableDelegate, "ectd_metadata");
                    result.Tables.Add(metadataTable);
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMetadatas threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("GetMetadatas threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query3DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {
                try
                {
                    var ds = new DataSet();
                    var appNameStr = (string)param0;
                    var seqNumStr = (string)param1;
                    var elnerenTitleStr = (string)param2;

                    var queryParams = new string[2];

                    if (appNameStr == "[ALL]")
                    {
                        queryParams[0] = string.Empty;
                    }
                    else
                    {
                        queryParams[0] = appNameStr;
                    }

                    if (elnerenTitleStr == "[ALL]")
                    {
                        queryParams[1] = string.Empty;
                    }
                    else
                    {
                        queryParams[1] = elnerenTitleStr;
                    }


                    var queryString = GetELNERENMetaDataSql(appNameStr, seqNumStr, elnerenTitleStr);
                    ds.Tables.Add(this.TrsGenericConnectCommand1Param("ELNERENMetadata", CommandType.Text, queryString, QueryELNERENMetaDataDelegate, queryParams));

                    queryString = GetELNERENCategoryMetaDataSql(appNameStr, seqNumStr, elnerenTitleStr);
                    ds.Tables.Add(this.TrsGenericConnectCommand1Param("ELNERENCategoryMetadata", CommandType.Text, queryString, QueryELNERENCategoryMetaDataDelegate, queryParams));

                    queryString = GetELNERENContentMetaDataSql(appNameStr, seqNumStr, elnerenTitleStr);
                    ds.Tables.Add(this.TrsGenericConnectCommand1Param("ELNERENContentMetadata", CommandType.Text, queryString, QueryELNERENContentMetaDataDelegate, queryParams));

                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query3DataSet threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Query3DataSet threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }


        private string GetELNERENMetaDataSql(string applicationName, string sequencenumber, string elnerenTitle)
        {
            var queryString =
                "SELECT"
                + "\tCAST(ECTD_METADATA.NodeGroupKey AS VARCHAR(2000)) \"Key\","
                + "CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR(2000)) \"ApplicationName\"," //ApplicationName
                + "CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR(2000)) \"SequenceNumber\"," //SequenceNumber
                + "CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR(2000)) \"Module\"," //Module
                + "CAST(ECTD_LEAFNODE.Title AS VARCHAR(2000)) \"Title\"," //Title
                + "CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR(2000)) \"Location\"," //Location
                + "CAST(ECTD_METADATA.MetadataName AS VARCHAR(2000)) \"MetadataName\"," //MetadataName
                + "CAST(ECTD_METADATA.MetadataValue AS VARCHAR(2000)) \"MetadataValue\"," //MetadataValue
                + "CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR(2000)) \"Application Key\"," //Application Key
                + "CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR(2000)) \"Submission Key\" " //Submission Key
                + "FROM ECTD_APPLICATION " //Main Table
                + "INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey "
                + "INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey "
                + "INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey "
                + "INNER JOIN ECTD_METADATA ON ECTD_LEAFNODE.NodeGroupKey = ECTD_METADATA.NodeGroupKey "
                + "WHERE ECTD_APPLICATION.IsDeleted = '0' and ECTD_SUBMISSION.IsDeleted = '0' and ECTD_FOLDERNODE.IsDeleted = '0' and ECTD_LEAFNODE.IsDeleted = '0' and ECTD_LEAFNODE.LeafType = 4 {0} {1} {2}";
            var queryParams = new string[3];
            if(applicationName == "[ALL]")
            {
                queryParams[0] = string.Empty;
            }
            else
            {
                queryParams[0] = "and ECTD_APPLICATION.ApplicationName = ?";
            }

            if (sequencenumber == "[ALL]")
            {
                queryParams[1] = string.Empty;
            }
            else
            {
                queryParams[1] = "and ECTD_SUBMISSION.SequenceNumber = " + Convert.ToInt32(sequencenumber).ToString();
            }

            if (elnerenTitle == "[ALL]")
            {
                queryParams[2] = string.Empty;
            }
            else
            {
                queryParams[2] = "and ECTD_LEAFNODE.Title = ?";
            }

            queryString = string.Format(queryString, queryParams[0], queryParams[1], queryParams[2]);

            return queryString;
        }

        private string GetELNERENCategoryMetaDataSql(string applicationName, string sequencenumber, string elnerenTitle)
        {
            var queryString =
                "SELECT"
                + "\tCAST(ECTD_NODEGROUP.ParentKey AS VARCHAR(2000)) \"Key\","
                + "CAST(ECTD_METADATA.NodeGroupKey AS VARCHAR(2000)) \"NodeGroupKey\","
                + "CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR(2000)) \"ApplicationName\"," //ApplicationName
                + "CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR(2000)) \"SequenceNumber\"," //SequenceNumber
                + "CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR(2000)) \"Module\"," //Module
                + "CAST(ECTD_LEAFNODE.Title AS VARCHAR(2000)) \"Title\"," //Title
                + "CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR(2000)) \"Location\"," //Location
                + "CAST(ECTD_METADATA.MetadataName AS VARCHAR(2000)) \"MetadataName\"," //MetadataName
                + "CAST(ECTD_METADATA.MetadataValue AS VARCHAR(2000)) \"MetadataValue\"," //MetadataValue
                + "CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR(2000)) \"Application Key\"," //Application Key
                + "CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR(2000)) \"Submission Key\" " //Submission Key
                + "FROM ECTD_APPLICATION " //Main Table
                + "INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey "
                + "INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey "
                + "INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey "
                + "INNER JOIN ECTD_NODEGROUP ON ECTD_LEAFNODE.NodeGroupKey = ECTD_NODEGROUP.ParentKey "
                + "INNER JOIN ECTD_METADATA ON ECTD_NODEGROUP.NodeGroupKey = ECTD_METADATA.NodeGroupKey "
                + "WHERE ECTD_APPLICATION.IsDeleted = '0' and ECTD_SUBMISSION.IsDeleted = '0' and ECTD_FOLDERNODE.IsDeleted = '0' and ECTD_LEAFNODE.IsDeleted = '0' and ECTD_LEAFNODE.LeafType = 4 and ECTD_NODEGROUP.IsDeleted = '0' {0} {1} {2}";
            var queryParams = new string[3];
            if (applicationName == "[ALL]")
            {
                queryParams[0] = string.Empty;
            }
            else
            {
                queryParams[0] = "and ECTD_APPLICATION.ApplicationName = ?";
            }

            if (sequencenumber == "[ALL]")
            {
                queryParams[1] = string.Empty;
            }
            else
            {
                queryParams[1] = "and ECTD_SUBMISSION.SequenceNumber = " + Convert.ToInt32(sequencenumber).ToString();
            }

            if (elnerenTitle == "[ALL]")
            {
                queryParams[2] = string.Empty;
            }
            else
            {
                queryParams[2] = "and ECTD_LEAFNODE.Title = ?";
            }

            queryString = string.Format(queryString, queryParams[0], queryParams[1], queryParams[2]);

            return queryString;
        }

        private string GetELNERENContentMetaDataSql(string applicationName, string sequencenumber, string elnerenTitle)
        {
            var queryString =
                "SELECT\tCAST(tb2.NodeGroupKey AS VARCHAR(2000)) \"Key\","
                + "CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR(2000)) \"ApplicationName\"," //ApplicationName
                + "CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR(2000)) \"SequenceNumber\"," //SequenceNumber
                + "CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR(2000)) \"Module\"," //Module
                + "CAST(tb2.\"ELNERENTitle\" AS VARCHAR(2000)) \"ELNEREN Title\"," //ELNEREN Title
                + "CAST(ECTD_LEAFNODE.Title AS VARCHAR(2000)) \"Title\"," //Title
                + "CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR(2000)) \"Location\"," //Location
                + "CAST(tb1.\"FileTag\" AS VARCHAR(2000)) \"File Tag\"," //File Tag
                + "CAST(tb1.\"SiteID\" AS VARCHAR(2000)) \"Site ID\"," //Site ID
                + "CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR(2000)) \"Application Key\"," //Application Key
                + "CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR(2000)) \"Submission Key\" " //Submission Key
                + "FROM ECTD_APPLICATION "
                + "INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey "
                + "INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey "
                + "INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey "
                + "INNER JOIN (SELECT FolderNodeKey, NodeGroupKey, LeafType \"ELNERENLeafType\", Title  \"ELNERENTitle\" FROM ECTD_LEAFNODE WHERE ECTD_LEAFNODE.IsDeleted = '0') tb2 ON ECTD_LEAFNODE.FolderNodeKey = tb2.FolderNodeKey "
                + "INNER JOIN (SELECT ECTD_LEAFNODE.LeafNodeKey \"LeafNodeKey\",ECTD_LEAFNODE.ReferenceLeafNodeKey \"ReferenceLeafNodeKey\",ECTD_LEAFNODE.LeafType \"LeafType\",ECTD_LEAFNODE.FileTag \"FileTag\",ECTD_LEAFNODE.SiteID \"SiteID\",elnerenLeaf.LeafType \"ELNERENLeafType\",elnerenLeaf.Title \"ELNERENTitle\" FROM ECTD_LEAFNODE "
                + "INNER JOIN ECTD_FOLDERNODE ON ECTD_LEAFNODE.FolderNodeKey = ECTD_FOLDERNODE.FolderNodeKey "
                + "INNER JOIN ECTD_LEAFNODE elnerenLeaf ON ECTD_FOLDERNODE.NodeGroupKey = elnerenLeaf.NodeGroupKey WHERE ECTD_LEAFNODE.IsDeleted = '0' and ECTD_FOLDERNODE.IsDeleted = '0' and elnerenLeaf.IsDeleted = '0' ) tb1 ON ECTD_LEAFNODE.LeafNodeKey = "
                + "(CASE WHEN tb1.\"LeafType\" = 8 THEN tb1.\"ReferenceLeafNodeKey\" ELSE tb1.\"LeafNodeKey\" END) "
                + "WHERE ECTD_APPLICATION.IsDeleted = '0' and ECTD_SUBMISSION.IsDeleted = '0' and ECTD_FOLDERNODE.IsDeleted = '0' and ECTD_LEAFNODE.IsDeleted = '0' and tb1.\"ELNERENLeafType\" = 4 and tb2.\"ELNERENLeafType\" = 4 {0} {1} {2}";
            var queryParams = new string[3];
            if (applicationName == "[ALL]")
            {
                queryParams[0] = string.Empty;
            }
            else
            {
                queryParams[0] = "and ECTD_APPLICATION.ApplicationName = ?";
            }

            if (sequencenumber == "[ALL]")
            {
                queryParams[1] = string.Empty;
            }
            else
            {
                queryParams[1] = "and ECTD_SUBMISSION.SequenceNumber = " + Convert.ToInt32(sequencenumber).ToString();
            }

            if (elnerenTitle == "[ALL]")
            {
                queryParams[2] = string.Empty;
            }
            else
            {
                queryParams[2] = "and tb1.\"ELNERENTitle\" = ? and tb2.\"ELNERENTitle\" = ?";
            }

            queryString = string.Format(queryString, queryParams[0], queryParams[1], queryParams[2]);

            return queryString;
        }

        public override DataTable Query2DataTable(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataTable");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataTable"))
            {
                try
                {
                    // create where statement for filteration
                    var productValue = (string) param0;
                    var submissionTypeValue = (string) param1;

                    var queryString = GetQueryApplicationMetaDataForReportSql();
                    var queryParams = new string[2];

                    if (productValue != "[ALL]")
                    {
                        queryString += @"where (ectd_metadata.metadataname = 'Product' and ectd_metadata.metadatavalue = ?) ";
                        queryParams[0] = productValue;
                    }
                    else
                    {
                        queryString += string.Format(@"where ectd_metadata.metadataname = 'Product' ");
                        queryParams[0] = String.Empty;
                    }

                    if (submissionTypeValue != "[ALL]")
                    {
                        queryString += @" or (ectd_metadata.metadataname = 'Submission Type' and ectd_metadata.metadatavalue = ?) ";
                        queryParams[1] = submissionTypeValue;
                    }
                    else
                    {
                        queryString += string.Format(@" or ectd_metadata.metadataname = 'Submission Type' ");
                        queryParams[1] = String.Empty;
                    }

                    return this.TrsGenericConnectCommand1Param(@"Query2DataTable", CommandType.Text, queryString, QuerySequenceTrackingDelegate, queryParams);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataTable threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Query2DataTable threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public DataTable QuerySequenceTrackingDelegate(ITrsDbCommand cmd, string[] param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside QuerySequenceTrackingDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "QuerySequenceTrackingDelegate"))
            {
                try
                {
                    if (!string.IsNullOrEmpty(param[0]))
                    {
                        cmd.Parameters.Add("productmetadatavalue", OleDbType.VarWChar, 200, "metadatavalue").Value = param[0];
                    }

                    if (!string.IsNullOrEmpty(param[1]))
                    {
                        cmd.Parameters.Add("subtypemetadatavalue", OleDbType.VarWChar, 200, "metadatavalue").Value = param[1];
                    }

                    var dt = QueryTableDelegate(cmd, @"SequenceTrackingTable");

                    return dt;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QuerySequenceTrackingDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        private string GetQueryApplicationMetaDataForReportSql()
        {
            var queryString = new StringBuilder();

            queryString.Append(@"select ectd_application.applicationname, ectd_application.applicationkey, ectd_nodegroup.nodegroupkey,ectd_metadata.metadatakey,
			ectd_metadata.metadataname,ectd_metadata.metadatavalue from ectd_metadata
			INNER JOIN ectd_nodegroup on ectd_nodegroup.nodegroupkey = ectd_metadata.nodegroupkey 
			INNER JOIN ectd_submission on ectd_submission.submissionkey = ectd_nodegroup.submissionkey
			INNER JOIN ectd_application on ectd_application.applicationkey = ectd_submission.applicationkey ");

            return queryString.ToString();
        }

        public DataSet GetAllEctdSubmissionMetaDatas()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllEctdSubmissionMetaDatas");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllEctdSubmissionMetaDatas"))
            {
                try
                {
                    var result = new DataSet();
                    var query = @"select distinct ng.submissionkey, md.NodeGroupKey, md.MetadataName,	md.MetadataValue 
								from ectd_metadata md 
								join ectd_nodegroup ng on ng.nodegroupkey = md.nodegroupkey and ng.IsDeleted = 0
								join ectd_template tp on tp.templatekey = ng.templatekey
								where
									md.IsHidden = 0 
									and (tp.Category = 'METADATA' or md.MetadataName in ('Property Name','Property Value'))
								order by submissionkey, nodegroupkey";
                    result.Tables.Add(this.TrsGenericConnectCommand1Param("GetAllEctdSubmissionMetaDatas", CommandType.Text, query, QueryTableDelegate, "MetaDatas"));

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllEctdSubmissionMetaDatas threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("GetAllEctdSubmissionMetaDatas threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        public DataSet GetMetadatasIncludePrimary(bool includeParent, long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetMetadatasIncludePrimary"))
            {
                try
                {
                    var condition = includeParent ? @"ecNG.parentkey <> -1" : @"ecNG.parentkey = -1";

                    var submissionKeyList = this.GetAllSubmissionKeybyApplicationId(applicationId).Result;
                    var count = submissionKeyList.Count() / 100;
                    if(count * 100 < submissionKeyList.Count())
                    {
                        count++;
                    }

                    DataTable allSubmissionDataTable = null;
                    var childTables = new ConcurrentBag<DataTable>();

                    Parallel.For(0, count, (index) =>
                    {
                        var subInfo = submissionKeyList.Skip(index * 100).Take(100);
                        var subKeyStr = string.Join(@",", subInfo);
                        var queryMetadata = string.Format(@"SELECT ecMD.* FROM ectd_metadata ecMD 
											INNER JOIN ectd_nodegroup ecNG ON ecMD.nodegroupkey = ecNG.nodegroupkey AND ecNG.IsDeleted = 0 and {0} 
											WHERE ecNG.submissionkey IN ({1})", condition, subKeyStr);

                        childTables.Add(this.TrsGenericConnectCommand1Param("query metadata", CommandType.Text, queryMetadata, this.QueryTableDelegate, $@"table{index}"));
                    }
                    );

                    var queryAppMetadata = string.Format(
                    @"SELECT ecMD.* FROM ectd_metadata ecMD 
											INNER JOIN ECTD_NODEGROUP ecNG ON ecMD.NodeGroupKey = ecNG.NodeGroupKey AND ecNG.IsDeleted = 0 and {0} 
											WHERE {2} in 
												(SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG 
														INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
														INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
														INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
															WHERE ecT.TemplateName = 'us-admin-primary' 
																AND nonPriS.ApplicationKey = {1} 
																AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
																AND nonPriM.MetadataName = 'Primary Submission Key')", condition, applicationId,
                    this.GetDbProvider() == DbProvider.PostgreSQL ? @"CAST(ecNG.SubmissionKey as character varying)" : @"ecNG.SubmissionKey");

                    var childTableAppMetadata = this.TrsGenericConnectCommand1Param("query metadata", CommandType.Text, queryAppMetadata, this.QueryTableDelegate, $@"table{count + 1}");

                    if(childTableAppMetadata != null && childTableAppMetadata.Rows.Count > 0 )
                    {
                        childTables.Add(childTableAppMetadata);
                    }

                    if(childTables.Count == 0)
                    {
                        throw new Exception(@"Metadata is not found!");
                    }

                    foreach (var childTable in childTables)
                    {
                        if (allSubmissionDataTable == null)
                        {
                            allSubmissionDataTable = childTable.Copy();
                        }
                        else
                            allSubmissionDataTable.Merge(childTable);
                    }

                    //rename the table name to "ectd_metadata"
                    allSubmissionDataTable.TableName = "ectd_metadata";

                    DataSet result = new DataSet("ectd_metadata");
                    result.Tables.Add(allSubmissionDataTable);
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetMetadatasIncludePrimary threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail(@"GetMetadatasIncludePrimary threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        private async Task<IEnumerable<long>> GetAllSubmissionKeybyApplicationId(long applicationId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllSubmissionKeybyApplicationId"))
            {
                IEnumerable<long> result = Enumerable.Empty<long>();
                try
                {
                    var query = string.Format(@"select submissionkey from ectd_submission where applicationkey = {0} and isdeleted = 0", applicationId);
                    result = this.TrsGenericConnectCommand(@"Retrieve all submission key by application key", CommandType.Text, query, GetAllSubmissionKeybyApplicationIdDelegate);
                }
                catch (Exception ex)
                {
                    Log.Error(@"GetAllSubmissionKeybyApplicationId throws exception", ex);
                }
                return await Task.FromResult(result);
            }
        }

        private IEnumerable<long> GetAllSubmissionKeybyApplicationIdDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllSubmissionKeybyApplicationIdDelegate"))
            {
                var result = new List<long>();
                try
                {
                    var dr = cmd.ExecuteReader();

                    while (dr.Read())
                    {
                        result.Add(Convert.ToInt64(dr[0]));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllSubmissionKeybyApplicationIdDelegate threw exception: ", e);
                    throw;
                }

                return result;
            }
        }
        #endregion
        #region Methods
        [Obsolete]
        public override ArrayList Execute2ArrayList(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute2ArrayList");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2ArrayList"))
            {
                try
                {
                    var query = string.Format(
                    @"SELECT DISTINCT Md.MetadataValue FROM ECTD_METADATA Md 
									JOIN ECTD_NODEGROUP Ng ON Ng.NodeGroupKey = Md.NodeGroupKey 
									JOIN ECTD_TEMPLATE Tl ON Tl.TemplateKey = Ng.TemplateKey 
									WHERE Ng.TemplateKey in ({0}) AND Md.MetadataName = '{1}' AND Ng.IsDeleted = 0 
									ORDER BY Md.MetadataValue", ToKeyList(param0), Convert.ToString(param1).Replace("'", "''"));
                    var dtAppNumbers = TrsGenericConnectCommand1Param("Execute2ArrayList", CommandType.Text, query, QueryTableDelegate, "tbAppNumbers");
                    var resultLst = new ArrayList();
                    resultLst.AddRange(dtAppNumbers?.Rows.Cast<DataRow>().Where(t => t[0] != DBNull.Value).Select(t => t[0].ToString()).ToList());
                    return resultLst;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute2ArrayList threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("Execute2ArrayList threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }

        private static string ToKeyList(object keys)
        {
            return string.Join(@",", Convert.ToString(keys).Split(',').Select(k => long.Parse(k.Trim()).ToString()));
        }

        protected DataTable QueryDelegate1(ITrsDbCommand cmd, IDictionary<string, object> param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryDelegate"))
            {
                try
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    object parameter = cmd.Parameters.Add("TemplateKeys", OleDbType.VarWChar, 100, "TemplateKeys").Value = param["TemplateKeys"];
                    cmd.Parameters.Add("MetaDataName", OleDbType.VarWChar, 100, "MetaDataName").Value = param["MetadataName"];

                    // Retrieve data
                    System.Data.DataTable dt = QueryTableDelegate(cmd, "tbAppNumbers");

                    return dt;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryDelegate threw exception: ", e);
                    throw;
                }
            }
        }


        public override DataSet QueryMetadata2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    string query = null;
                    if (this.GetDbProvider() == DbProvider.MySQL)
                    {
                        //Condition added for Mysql
                        query = @"select x.metadatakey, x.nodegroupkey, x.metadatavalue, x.metadataname, x.sortorder, x.IsHidden  from ectd_metadata x where " +
                                @" metadataname  = ? and metadatakey in(" +
                                @" select min(y.metadatakey) from ectd_metadata y where " +
                                @" metadataname  = ? group by y.metadatavalue ) and " +
                                @"nodegroupkey in(select z.nodegroupkey from ectd_nodegroup z where " +
                                string.Format("z.nodegroupkey = nodegroupkey and z.templateKey in (select t.templateKey from ectd_template t where t.type = '{0}'))", Convert.ToString(param1).Replace("'", "''"));
                    }
                    else if (this.GetDbProvider() == DbProvider.PostgreSQL)
                    {
                        //Condition added for postgreSQL
                        query = @"select x.metadatakey, x.nodegroupkey, x.metadatavalue, x.metadataname, x.sortorder, x.IsHidden  from ectd_metadata x where " +
                @" metadataname  = ? and metadatakey in(" +
                @" select min(y.metadatakey) from ectd_metadata y where " +
                @" metadataname  = ? group by CAST(y.metadatavalue AS bytea) ) and " +
                @"nodegroupkey in(select z.nodegroupkey from ectd_nodegroup z where " +
                string.Format("z.nodegroupkey = nodegroupkey and z.templateKey in (select t.templateKey from ectd_template t where t.type = '{0}'))", Convert.ToString(param1).Replace("'", "''"));
                    }

                    else
                    {
                        query = @"select x.metadatakey, x.nodegroupkey, x.metadatavalue, x.metadataname, x.sortorder, x.IsHidden  from ectd_metadata x where " +
                                @" metadataname  = ? and metadatakey in(" +
                                @" select min(y.metadatakey) from ectd_metadata y where " +
                                @" metadataname  = ? group by CAST(y.metadatavalue AS varbinary(4000)) ) and " +
                                @"nodegroupkey in(select z.nodegroupkey from ectd_nodegroup z where " +
                                string.Format("z.nodegroupkey = nodegroupkey and z.templateKey in (select t.templateKey from ectd_template t where t.type = '{0}'))", Convert.ToString(param1).Replace("'", "''"));
                    }

                    return TrsGenericConnectCommand1Param("QueryMetadata2DataSet", CommandType.Text, query, QueryDelegate, param0);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("QueryMetadata2DataSet threw exception: ", e);
                    CustomErrorDetail details = new CustomErrorDetail("QueryMetadata2DataSet threw exception", e.Message);
                    throw new Exception(details.ErrorString);
                }
            }
        }
        #endregion
    }
}
