/*
 * Records and reads node history rows for publications. AddNew runs the insert stored procedure
 * and returns the key it generates. Query6DataTable builds a filtered report query, and
 * Query1DataTable builds a history listing for one publication. Each public method builds the
 * command text and hands it to the inherited TrsGenericConnectCommand1Param together with a
 * delegate, which receives the command and the parameter object and adds parameters, executes and
 * returns the result. Public methods log failures and rethrow a new Exception built from
 * CustomErrorDetail, so callers get only message text, not the original exception type.
 */
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using System;
using System.Data;
using System.Reflection;
using SR = System.Reflection;
using log4net;  // Need this for ILog etc.
using Table = VELTATIA.TRS.DB.Interface.Tables;


namespace VELTATIA.TRS.WCF.DB.Base
{
	public class NodeHistoryDBAccess : DBAccess, INodeHistoryDBAccess, IRepository<IpubNodehistory>
	{
		//  This is the new Structured Error Handling and Logging Process
		private static readonly ILog Log = LogManager.GetLogger(SR.MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name { get { return "NODEHISTORY"; } }

		#region IRepository
        public long? AddNew(IpubNodehistory param)
        {
			if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

			using( LogTimerFactory.DatabaseRunTimer( Log, "AddNew" ) ) 
			{
				try 
				{
					// The stored procedure name and the AddNewDelegate callback go to the base
					// helper, which supplies the command that the delegate fills and executes.
					return TrsGenericConnectCommand1Param<long?, IpubNodehistory>("AddNew", CommandType.StoredProcedure, "spIPUBNodeHistoryInsert", new TrsGenericDelegate1Param<long?, IpubNodehistory>(AddNewDelegate), param);
				}
				catch(Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", e);
					VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail cert = new VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail("AddNew threw exception", e.Message );
					throw new Exception(cert.ErrorString);
				}
			}
		}

		protected long? AddNewDelegate(ITrsDbCommand cmd, IpubNodehistory param)
		{
			using( LogTimerFactory.DatabaseRunTimer( Log, "AddNewDelegate" ) ) 
			{
				try 
				{
					// HistoryKey is an output parameter, so the procedure fills it and the method
					// reads it back after execution.
					var oleHistoryKey = cmd.Parameters.Add("HistoryKey", System.Data.OleDb.OleDbType.BigInt, 0, "HistoryKey");
					oleHistoryKey.Direction = ParameterDirection.Output;
					// OleDb binds parameters by position, so this order must match
					// spIPUBNodeHistoryInsert's parameter list. The sizes cap the text values: 100
					// for the user name, 2000 for the reason and 200 for the resource id and each
					// ParamN.
					cmd.Parameters.Add("TreeNodeKey", System.Data.OleDb.OleDbType.BigInt, 0, "TreeNodeKey").Value = param.TreeNodeKey;
					cmd.Parameters.Add("ActionCode", System.Data.OleDb.OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
					cmd.Parameters.Add("UserName", System.Data.OleDb.OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
					cmd.Parameters.Add("ActionDate", System.Data.OleDb.OleDbType.Date, 8, "ActionDate").Value = param.ActionDate;
					cmd.Parameters.Add("ReasonForChange", System.Data.OleDb.OleDbType.VarWChar, 2000, "ReasonForChange").Value = param.ReasonForChange;
					cmd.Parameters.Add("StringResourceId", System.Data.OleDb.OleDbType.VarWChar, 200, "StringResourceId").Value = param.StringResourceId;
					cmd.Parameters.Add("Param0", System.Data.OleDb.OleDbType.VarWChar, 200, "Param0").Value = param.Param0;
					cmd.Parameters.Add("Param1", System.Data.OleDb.OleDbType.VarWChar, 200, "Param1").Value = param.Param1;
					cmd.Parameters.Add("Param2", System.Data.OleDb.OleDbType.VarWChar, 200, "Param2").Value = param.Param2;
					cmd.Parameters.Add("Param3", System.Data.OleDb.OleDbType.VarWChar, 200, "Param3").Value = param.Param3;
					cmd.Parameters.Add("Param4", System.Data.OleDb.OleDbType.VarWChar, 200, "Param4").Value = param.Param4;
					cmd.Parameters.Add("Param5", System.Data.OleDb.OleDbType.VarWChar, 200, "Param5").Value = param.Param5;
					cmd.ExecuteNonQuery();
		
					// The output value is only available after ExecuteNonQuery has run.
					return (long?)oleHistoryKey.Value;
				}
				catch(Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", e);
					// A bare throw keeps the original exception for AddNew's catch, which wraps
					// it.
					throw;
				}
			}
		}

        public long? Delete(long param)
        {
            throw new NotImplementedException();
        }

		public IpubNodehistory Find(long param)
		{
			throw new NotImplementedException();
		}

        public long? Update(IpubNodehistory param)
        {
            throw new NotImplementedException();
        }

		#endregion //IRepository

		//  This method is used to generate content for the report
		public override DataTable Query6DataTable(object param0, object param1, object param2, object param3, object param4, object param5)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query6DataTable");

			using( LogTimerFactory.DatabaseRunTimer( Log, "Query6DataTable" ) ) 
			{
				try 
				{
					// The six untyped arguments are unboxed by position and must be exactly int,
					// string, string, string, DateTime, DateTime. A wrong type throws
					// InvalidCastException, which the catch below wraps.
					int intActionCode = (int)param0;
					string publicationName = (string)param1;
					string volumeName = (string)param2;
					string userName = (string)param3;
					DateTime startDate = (DateTime)param4;
					DateTime endDate = (DateTime)param5;

					VELTATIA.TRS.Common.Data.Interface.Enums.DbProvider dbProvider = GetDbProvider();

					// Every text column is cast to VARCHAR(2000). "Action Date" is returned as an
					// empty string, and the real timestamp is in "Action Date DateTime".
					string queryString = @"SELECT CAST('' AS VARCHAR(2000)) ""Action Date"",IPUB_NODEHISTORY.ActionDate  ""Action Date DateTime"",CAST(IPUB_NODEHISTORY.ActionCode AS VARCHAR(2000)) ""Action"",CAST(IPUB_NODEHISTORY.UserName AS VARCHAR(2000)) ""Action By"",CAST(IPUB_VOLUME.VolumeName AS VARCHAR(2000)) ""Volume"",CAST(IPUB_NODEHISTORY.StringResourceId AS VARCHAR(2000)) ""StringResourceId"",CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR(2000)) ""Publication"",CAST(IPUB_NODEHISTORY.Param0 AS VARCHAR(2000)) ""Param0"",CAST(IPUB_NODEHISTORY.Param1 AS VARCHAR(2000)) ""Param1"",CAST(IPUB_NODEHISTORY.Param2 AS VARCHAR(2000)) ""Param2"",CAST(IPUB_NODEHISTORY.Param3 AS VARCHAR(2000)) ""Param3"",CAST(IPUB_NODEHISTORY.Param4 AS VARCHAR(2000)) ""Param4"",CAST(IPUB_NODEHISTORY.Param5 AS VARCHAR(2000)) ""Param5"" FROM IPUB_NODEHISTORY INNER JOIN IPUB_NODE on IPUB_NODEHISTORY.TreeNodeKey = IPUB_NODE.NodeKey INNER JOIN IPUB_VOLUME on IPUB_NODE.VolumeKey = IPUB_VOLUME.VolumeKey INNER JOIN IPUB_PUBLICATION on IPUB_NODE.PublicationKey = IPUB_PUBLICATION.PublicationKey ";

					// An action code of 0 means no action filter. Any other value is formatted
					// directly into the text because it is an int.
					if(intActionCode != 0)
					{
						queryString += string.Format("WHERE IPUB_NODEHISTORY.ActionCode = {0} ", intActionCode);
					}

					// "[ALL]" means no filter. Each filter adds WHERE if none is present yet,
					// otherwise "and". For example, action code 3, user "[ALL]" and publication
					// "P" give "WHERE ...ActionCode = 3 and ...PublicationName = ?", which has one
					// placeholder.
					if(userName != "[ALL]")
					{
						if(queryString.IndexOf("WHERE") == -1)
							queryString += "WHERE IPUB_NODEHISTORY.UserName = ? ";
						else
							queryString += "and IPUB_NODEHISTORY.UserName = ? ";
					}

					// The ? placeholders are appended in the order user, publication, volume.
					// Query6DataTableDelegate adds its parameters in that same order, and the two
					// must stay aligned because OleDb binds by position.
					if(publicationName != "[ALL]")
					{
						if(queryString.IndexOf("WHERE") == -1) 
							queryString += "WHERE IPUB_PUBLICATION.PublicationName = ? ";
						else
							queryString += "and IPUB_PUBLICATION.PublicationName = ? ";
					}
					if(volumeName != "[ALL]")
					{
						if(queryString.IndexOf("WHERE") == -1)
							queryString += "WHERE IPUB_VOLUME.VolumeName = ? ";
						else
							queryString += "and IPUB_VOLUME.VolumeName = ? ";
					}
					if(startDate.ToString() != string.Empty)
					{
						// The dates are written as provider-specific literals from
						// CreateDateString, not placeholders, so they add nothing to the
						// delegate's parameter list.
						if(queryString.IndexOf("WHERE") == -1)
							queryString += string.Format("WHERE IPUB_NODEHISTORY.ActionDate BETWEEN  {0} AND {1}", CreateDateString(dbProvider, startDate), CreateDateString(dbProvider, endDate));
						else
							queryString += string.Format("And IPUB_NODEHISTORY.ActionDate BETWEEN  {0} AND {1}", CreateDateString(dbProvider, startDate), CreateDateString(dbProvider, endDate));
					}
					// Only the three string filters are passed on, so the delegate can decide
					// again which placeholders exist.
					object objparams = new { UserName = userName, PublicationName = publicationName, VolumeName = volumeName };

					return TrsGenericConnectCommand1Param<DataTable, object>("Query6DataTable", CommandType.Text, queryString, new TrsGenericDelegate1Param<DataTable, object>(Query6DataTableDelegate), objparams);
				}
				catch(Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query6DataTable threw exception: ", e);
					VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail cert = new VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail("Query6DataTable threw exception", e.Message );
					throw new Exception(cert.ErrorString);
				}
			}
		}

		/// <summary>
		/// Because param is dynamic, UserName, PublicationName and VolumeName are read from the
		/// anonymous object at runtime.
		/// </summary>
		private DataTable Query6DataTableDelegate(ITrsDbCommand cmd, dynamic param)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query6DataTableDelegate");

			using( LogTimerFactory.DatabaseRunTimer( Log, "Query6DataTableDelegate" ) ) 
			{
				try 
				{
					//  Check to see if we need to Add parameters
					if (param.UserName != "[ALL]")
					{
						var parameterUserName = cmd.Parameters.Add("UserName", System.Data.OleDb.OleDbType.VarWChar, 100, "UserName");
						parameterUserName.Value = param.UserName;
					}
					//  Check to see if we need to Add parameters
					if (param.PublicationName != "[ALL]")
					{
						var parameterPublicationName = cmd.Parameters.Add("PublicationName", System.Data.OleDb.OleDbType.VarWChar, 1000, "PublicationName");
						parameterPublicationName.Value = param.PublicationName;
					}
					//  Check to see if we need to Add parameters
					if (param.VolumeName != "[ALL]")
					{
						var parameterVolumeName = cmd.Parameters.Add("VolumeName", System.Data.OleDb.OleDbType.VarWChar, 1000, "VolumeName");
						parameterVolumeName.Value = param.VolumeName;
					}
					//  This should return a Table called 'NodeHistoryTable'
					DataTable dtResultTable = QueryTableDelegate(cmd, "NodeHistoryTable");

					return dtResultTable;
				}
				catch(Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query6DataTableDelegate threw exception: ", e);
					throw;
				}
			}
		}

		//  This method is used to generate content for the PublicationHistory.
		public override DataTable Query1DataTable(object param0)
		{
			if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataTable");

			using( LogTimerFactory.DatabaseRunTimer( Log, "Query1DataTable" ) ) 
			{
				try 
				{
					string selectCommand = String.Empty;

					VELTATIA.TRS.Common.Data.Interface.Enums.DbProvider dbProvider = GetDbProvider();

					// The columns are aliased so that job queue fields appear as jobstartdate,
					// jobenddate and jobstatus next to the history fields.
					selectCommand = "SELECT treenodekey, actioncode, actiondate, param5, StartDate jobstartdate, EndDate jobenddate, JobStatus jobstatus FROM IPUB_NODEHISTORY";
					// Param5 is written as text (VarWChar in AddNewDelegate), so on PostgreSQL
					// JobKey is cast to varchar for the join. Other providers compare the columns
					// directly.
					if (dbProvider == VELTATIA.TRS.Common.Data.Interface.Enums.DbProvider.PostgreSQLDBProvider)
					{
						selectCommand += " LEFT OUTER JOIN VELVOVO_JOBQUEUE on IPUB_NODEHISTORY.Param5 = CAST(VELVOVO_JOBQUEUE.JobKey as varchar)";
					}
					else
					{
						selectCommand += " LEFT OUTER JOIN VELVOVO_JOBQUEUE on IPUB_NODEHISTORY.Param5 = VELVOVO_JOBQUEUE.JobKey";
					}

					// The LEFT OUTER JOINs keep history rows that have no matching job or node.
					// Rows are ordered newest first.
					selectCommand += " LEFT OUTER JOIN IPUB_NODE on IPUB_NODEHISTORY.TREENODEKEY = IPUB_NODE.NodeKey WHERE PUBLICATIONKEY='{0}' ORDER BY actiondate DESC";
					// The publication key goes inside a quoted literal, so single quotes are
					// doubled first. For example, ab'c becomes 'ab''c'.
					selectCommand = string.Format(selectCommand, param0.ToString().Replace("'", "''"));

					// The string passed to QueryTableDelegate is the name of the result table,
					// "ipub_publicationhistory", not a query parameter.
					return TrsGenericConnectCommand1Param<DataTable, string>("Query1DataTable", CommandType.Text, selectCommand, new TrsGenericDelegate1Param<DataTable, string>(QueryTableDelegate), "ipub_publicationhistory");
				}
				catch(Exception e)
				{
					if (Log.IsErrorEnabled) Log.Error("Query1DataTable threw exception: ", e);
					VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail cert = new VELTATIA.TRS.WCF.DB.Objects.CustomErrorDetail("Query1DataTable threw exception", e.Message );
					throw new Exception(cert.ErrorString);
				}
			}
		}
	}
}
