/*
 * Holds the application-level SQL queries of the partial ApplicationDBAccess class. They return
 * application trees filtered by region, applications found by name, key, submission, metadata or
 * template, and granted applications. Each public method builds SQL text, runs it through
 * TrsGenericConnectCommand or TrsGenericConnectCommand1Param with a delegate that binds any
 * positional ? parameter and reads the result, and times the work with a database timer. On
 * failure a method logs the exception and throws a new plain Exception that carries only
 * CustomErrorDetail's error string, so callers lose the original type and stack; the bind
 * delegates rethrow the original instead. Rows marked deleted are left out through IsDeleted = 0
 * unless noted otherwise.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Base;

using log4net;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Base
{
	public partial class ApplicationDBAccess :  DBAccess, IApplicationDBAccess
	{
		#region Functions
		/// <summary>
		/// Returns one tbApplication table listing applications that have a regional node group of
		/// one of the listed region types and versions. Each row has the region, a zero priv
		/// column, a submission count and a status.
		/// </summary>
		public DataSet GetEctdApplicationTreeByRegional(bool haveCustomFields, List<string> listRegion, bool includeDeletedApp)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetEctdApplicationTreeByRegional");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdApplicationTreeByRegional"))
			{
				try
				{
					// A null or empty region list returns an empty tbApplication table without
					// querying the database.
					if (listRegion == null || listRegion != null && listRegion.Count == 0)
					{
						DataSet dataSet = new DataSet("apptable");
						dataSet.Tables.Add(new DataTable("tbApplication"));
						return dataSet;
					}

					// Each entry has the form "type;version". The type is upper-cased, and both
					// parts have single quotes doubled so they stay inside one SQL literal. For
					// ["eu;3.0", "us;2.3"] the filter is c.Type = 'EU' and c.Version = '3.0' or
					// c.Type = 'US' and c.Version = '2.3'. An entry without ';' throws on
					// splitValues[1] and ends in the catch.
					var splitValues = listRegion[0].Split(';');
					string regionType = $" c.Type = '{splitValues[0].ToUpper().Replace("'", "''")}' and c.Version = '{splitValues[1].Replace("'", "''")}'";

					for (int counter = 1; counter < listRegion.Count; counter++)
					{
						splitValues = listRegion[counter].Split(';');
						regionType += $" \r\n or c.Type = '{splitValues[0].ToUpper().Replace("'", "''")}' and c.Version = '{splitValues[1].Replace("'", "''")}' ";
					}
					DbProvider dbProvider = GetDbProvider();
					// On PostgreSQL the zero literal is cast to BIGINT, so priv comes back as a
					// 64-bit integer; other providers get the bare literal.
					string priv = dbProvider == DbProvider.PostgreSQL ? "CAST(0000000000000000 AS BIGINT) priv" : "0000000000000000 priv";
					// With custom fields every ectd_application column is returned; otherwise only
					// the key and the name are.
					string fieldToUse = Convert.ToBoolean(haveCustomFields) ? "ectd_application.*" : "ectd_application.applicationkey, ectd_application.applicationname";
					string commandText = string.Empty;

					// Both queries wrap the region filter in parentheses because AND binds tighter
					// than OR, and without them the per-entry pairs would mix with the join
					// conditions. When deleted applications are included, neither submissions nor
					// applications are filtered on isdeleted.
					if (includeDeletedApp)
					{
						// The left join together with regional.Type is not NULL keeps only
						// applications with a matching regional node group. An application gets
						// one row per region type and submission status, carrying the count of
						// joined submission rows in that group.
						commandText += "  select regional.type region," + priv + ",submissions, status, " + fieldToUse + @" 
										from ectd_application
											left outer join (
												select distinct c.type, a.applicationkey, count(a.submissionkey) submissions, a.status
												from ectd_submission a, ectd_nodegroup b, ectd_template c
												where a.submissionkey = b.submissionkey and
													b.templatekey = c.templatekey and
													c.category = 'REGIONAL' and
													(" + regionType + @")
												group by a.applicationkey, c.type, a.status ) regional
											on ectd_application.applicationkey = regional.applicationkey where regional.Type is not NULL order by ectd_application.applicationname ";
					}
					else
					{
						// Same query, but deleted submissions are left out of the counts and
						// deleted applications are left out of the result.
						commandText += "  select regional.type region," + priv + ",submissions, status, " + fieldToUse + @" 
									from ectd_application
										left outer join (
											select distinct c.type, a.applicationkey, count(a.submissionkey) submissions, a.status
											from ectd_submission a, ectd_nodegroup b, ectd_template c
											where a.submissionkey = b.submissionkey and
												b.templatekey = c.templatekey and
												a.isdeleted = 0 and c.category = 'REGIONAL' and
												(" + regionType + @")
											group by a.applicationkey, c.type, a.status ) regional
										on ectd_application.applicationkey = regional.applicationkey
										where ectd_application.isdeleted = 0  and regional.Type is not NULL order by ectd_application.applicationname";
					}

					DataSet dataSet_App = new DataSet("apptable");

					// The "tbApplication" argument goes to QueryTableDelegate; it is the same name
					// the table of the empty result carries.
					DataTable dataTable = TrsGenericConnectCommand1Param<DataTable, string>(
						"GetEctdApplicationTreeByRegional",
						CommandType.Text,
						commandText,
						QueryTableDelegate,
						"tbApplication");

					dataSet_App.Tables.Add(dataTable);

					return dataSet_App;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetEctdApplicationTreeByRegional threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetEctdApplicationTreeByRegional threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		/// <summary>
		/// Application tree without a region filter; param0 is read as a bool that chooses all
		/// columns or only the key and the name.
		/// </summary>
		public override DataSet Query1DataSet(object param0)
		{

			if (Log.IsDebugEnabled)
				Log.Debug("Inside Query1DataSet");

			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
			{
				try
				{
					string fieldToUse = Convert.ToBoolean(param0) ? "ectd_application.*" : "ectd_application.applicationkey, ectd_application.applicationname";

					// There is no regional.Type is not NULL filter here, so an application with no
					// regional node group still appears, with null region, submissions and status.
					// The priv column is the bare zero literal on every provider.
					string query = @"select regional.type region,0000000000000000 priv,submissions, status, " + fieldToUse + @" from ectd_application left outer join ( 
					select distinct c.type, a.applicationkey, count(a.submissionkey) submissions, a.status 
					from ectd_submission a, ectd_nodegroup b, ectd_template c 
					where a.submissionkey = b.submissionkey and b.templatekey = c.templatekey and a.isdeleted = 0 and c.category = 'REGIONAL' 
					group by a.applicationkey, c.type, a.status ) regional 
					on ectd_application.applicationkey = regional.applicationkey 
					where ectd_application.isdeleted = 0 order by ectd_application.applicationname";

					DataSet dataSet_App = new DataSet("apptable");

					DataTable dataTable = TrsGenericConnectCommand1Param<DataTable, string>(
						"Get EctdApplication Tree",
						CommandType.Text,
						query,
						QueryTableDelegate,
						"tbApplication");

					dataSet_App.Tables.Add(dataTable);

					return dataSet_App;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("Query1DataSet threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public override DataTable Query1DataTable(object param0)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside Query1DataTable");

			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataTable"))
			{
				try
				{
					// param0 must be a string template type; "[ALL]" turns off the type filter.
					string templateType = (string)param0;

					string query =
						@"SELECT DISTINCT ECTD_APPLICATION.ApplicationName,ECTD_APPLICATION.ApplicationKey FROM ECTD_APPLICATION INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey 
						INNER JOIN ECTD_NODEGROUP ON ECTD_SUBMISSION.SubmissionKey = ECTD_NODEGROUP.SubmissionKey 
						INNER JOIN ECTD_TEMPLATE ON ECTD_NODEGROUP.TemplateKey = ECTD_TEMPLATE.TemplateKey 
						WHERE ECTD_APPLICATION.IsDeleted = '0' AND ECTD_SUBMISSION.IsDeleted = '0' AND ECTD_NODEGROUP.IsDeleted = '0' AND ECTD_TEMPLATE.Category = 'REGIONAL' {0} order by ECTD_APPLICATION.ApplicationName";

					string appendQuery = string.Empty;
					// Only a real type adds the ? marker, and the bind delegate below is chosen to
					// match, so the number of markers and bound parameters stay in step.
					if (templateType != "[ALL]")
					{
						appendQuery = @"AND ECTD_TEMPLATE.Type = ?";
					}

					// {0} receives either the type filter or an empty string; the query has no
					// other braces that string.Format could misread.
					query = string.Format(query, appendQuery);

					DataTable dataTable = new DataTable();
					if (templateType != "[ALL]")
					{
						// The template type is handed to QueryApplicationByTemplateTypeDelegate
						// for the single ? marker.
						dataTable = TrsGenericConnectCommand1Param<DataTable, string>(
							"Query1DataTable",
							CommandType.Text,
							query,
							QueryApplicationByTemplateTypeDelegate,
							templateType);
					}
					else
					{
						// With no marker to bind, the plain table delegate runs the query and is
						// given "ECTDApplications" as its argument.
						dataTable = TrsGenericConnectCommand1Param<DataTable, string>(
							"Query1DataTable",
							CommandType.Text,
							query,
							QueryTableDelegate,
							"ECTDApplications");
					}

					return dataTable;

				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("Query1DataTable threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("Query1DataTable threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		/// <summary>
		/// users is placed directly after IN, so the caller must pass a parenthesised key list such
		/// as (1,2,3). An empty or malformed list fails in the database and ends in the catch.
		/// </summary>
		public DataTable GetGrantedApplications(string users)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetGrantedApplications");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetGrantedApplications"))
			{
				try
				{
					// Returns one row per application and ACL entry of object type 3 for the
					// listed users, ordered by user key and then by application name.
					string query = @"SELECT ECTD_APPLICATION.*,VELVOVO_ACLENTRY.UserKey,VELVOVO_ACLENTRY.Privilege
                    FROM ECTD_APPLICATION
                    INNER JOIN VELVOVO_ACLENTRY ON ECTD_APPLICATION.ApplicationKey = VELVOVO_ACLENTRY.ObjectKey
                    WHERE ECTD_APPLICATION.IsDeleted = 0 AND VELVOVO_ACLENTRY.ObjectType = 3 AND VELVOVO_ACLENTRY.UserKey IN " + users +
					" ORDER BY VELVOVO_ACLENTRY.UserKey, ECTD_APPLICATION.ApplicationName";

					DataTable dataTable = TrsGenericConnectCommand1Param<DataTable, string>(
						"GetGrantedApplications",
						CommandType.Text,
						query,
						QueryTableDelegate,
						"GrantedApplicationsTable");

					return dataTable;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetGrantedApplications threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetGrantedApplications threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public DataSet GetApplicationKeyByMetaData(string metaDataName, string metaDataValue)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetApplicationKeyByMetaData");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationKeyByMetaData"))
			{
				try
				{
					DataSet dataSet = new DataSet();

					// Matches the value as a substring and the name exactly, both ignoring case
					// because both sides are upper-cased. For example, name "product" and value
					// "abc" match a PRODUCT entry whose value contains "ABC".
					string query = "Select distinct(A.applicationkey) From ECTD_METADATA C ,ECTD_NODEGROUP B,ECTD_SUBMISSION A ";
					query += "Where A.IsDeleted = 0 and B.IsDeleted=0 and C.NodeGroupKey=B.NodeGroupKey And B.SubmissionKey=A.SubmissionKey ";
					// The ? markers are positional, value first and name second, so
					// QueryApplicationKeyMetaData must bind them in that order.
					query += "AND ( Upper(C.MetadataValue) LIKE CONCAT(CONCAT('%', ?),'%')) AND (Upper(C.MetadataName) = ?)";

					// A null name or value throws on ToUpper before any query runs, and the catch
					// rethrows it as a plain Exception.
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, EctdMetadata>(
						"GetApplicationKeyByMetaData",
						CommandType.Text,
						query,
						QueryApplicationKeyMetaData,
						new EctdMetadata { MetadataName = metaDataName.ToUpper(), MetadataValue = metaDataValue.ToUpper() }));

					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetApplicationKeyByMetaData threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetApplicationKeyByMetaData threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public DataSet GetApplicationKeyBySubmissionTypeMetaData(string metaDataValue)
		{

			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetApplicationKeyBySubmissionTypeMetaData");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationKeyBySubmissionTypeMetaData"))
			{
				try
				{
					DataSet dataSet = new DataSet();

					string query = "Select distinct(A.applicationkey) From ECTD_METADATA C ,ECTD_NODEGROUP B,ECTD_SUBMISSION A ";
					query += "Where A.IsDeleted = 0 and B.IsDeleted=0 and C.NodeGroupKey=B.NodeGroupKey And B.SubmissionKey=A.SubmissionKey ";
					// Uses the same substring match on the value, but the name must be SUBMISSION
					// TYPE or PROPERTY VALUE. The OR is in parentheses so it stays inside the AND
					// chain.
					query += "AND ( Upper(C.MetadataValue) LIKE CONCAT(CONCAT('%', ?),'%')) AND (Upper(C.MetadataName) = 'SUBMISSION TYPE' or Upper(C.MetadataName) = 'PROPERTY VALUE')";

					dataSet.Tables.Add(
						TrsGenericConnectCommand1Param<DataTable, string>(
							"GetApplicationKeyBySubmissionTypeMetaData",
							CommandType.Text,
							query,
							QueryApplicationKeyBySubmissionTypeMetaData,
							metaDataValue));

					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetApplicationKeyBySubmissionTypeMetaData threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetApplicationKeyBySubmissionTypeMetaData threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public DataSet GetApplicationRegionMappingTable()
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetApplicationRegionMappingTable");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationRegionMappingTable"))
			{
				try
				{
					DataSet dataSet = new DataSet();

					// Returns one row per submission and regional node group, with no IsDeleted
					// filter and no DISTINCT, so deleted rows and repeated application-type pairs
					// are included.
					string query = @"select a.applicationkey,c.type from ectd_submission a, ectd_nodegroup b, ectd_template c where 
									a.submissionkey = b.submissionkey and b.templatekey = c.templatekey and 
									c.category='REGIONAL'";
					dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>(
						"GetApplicationRegionMappingTable",
						CommandType.Text,
						query,
						QueryTableDelegate,
						"region"));

					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetApplicationRegionMappingTable threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetApplicationRegionMappingTable threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public override DataTable Query2DataTable(object param0, object param1)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside Query2DataTable");

			using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataTable"))
			{
				try
				{
					// param0 is the metadata name, and param1 must be a boxed long, because the
					// unboxing cast throws InvalidCastException for a boxed int.
					string filename = (string)param0;

					long templateKey = (long)param1;

					// Finds applications with a live node group of the given template that carries
					// a metadata entry named after the file with the value 'true'. DISTINCT folds
					// the rows of several entries and submissions into one key each.
					string query = @"SELECT DISTINCT SUB.APPLICATIONKEY 
								FROM ECTD_SUBMISSION SUB INNER JOIN ECTD_NODEGROUP NOD ON SUB.SUBMISSIONKEY = NOD.SUBMISSIONKEY 
								INNER JOIN ECTD_METADATA MD ON NOD.NODEGROUPKEY = MD.NODEGROUPKEY AND (EXISTS (Select MetadataValue from ECTD_METADATA WHERE NODEGROUPKEY =  MD.NODEGROUPKEY AND MetadataName = ? AND MetadataValue = 'true')) 
								WHERE SUB.ISDELETED = 0 AND NOD.ISDELETED = 0 AND NOD.TemplateKey = {0}";
					// The template key is a long, so formatting it into the text adds only a
					// number; the file name stays a bound ? parameter.
					query = string.Format(query, templateKey);

					return TrsGenericConnectCommand1Param<DataTable, string>(
						"Query2DataTable",
						CommandType.Text,
						query,
						QueryApplicationContainningFileDelegate,
						filename);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("Query2DataTable threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("Query2DataTable threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public override bool Query1Bool(object param0)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside Query1Bool");

			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1Bool"))
			{
				try
				{
					// True when at least one non-deleted application has exactly this name. COUNT
					// always returns one row, so the scalar is never missing.
					string applicationName = (string)param0;

					string query = "SELECT COUNT(ApplicationKey) FROM ECTD_APPLICATION WHERE ApplicationName = ? AND ISDELETED = 0";

					return Convert.ToInt32(TrsGenericConnectCommand1Param<object, string>(
						"Query1Bool",
						CommandType.Text,
						query,
						Query1BoolDelegate,
						applicationName)) > 0;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("Query1Bool threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("Query1Bool threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public object Query1BoolDelegate(ITrsDbCommand cmd, string param)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside Query1BoolDelegate");

			using (LogTimerFactory.DatabaseRunTimer(Log, "Query1BoolDelegate"))
			{
				try
				{
					// Binds the name to the single ? marker as a Unicode string of up to 200
					// characters.
					cmd
					   .Parameters.Add("ApplicationName", OleDbType.VarWChar, 200, "ApplicationName")
					   .Value = param;

					return ExecuteScalarQueryDelegate(cmd);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("Query1BoolDelegate threw exception: ", ex);

					// Rethrown unchanged; the calling query method logs it again and wraps it.
					throw;
				}
			}
		}

		public EctdApplication GetApplicationBySubmissionKey(long submissionKey)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetApplicationBySubmissionKey");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationBySubmissionKey"))
			{
				try
				{
					// The key is a long, so interpolating it adds only a number. SingleOrDefault
					// returns null for an unknown submission and throws if the join yields several
					// rows.
					string query = $@"
select
	*
from 
	ectd_application app
join
	ectd_submission subm
on
	subm.applicationkey = app.applicationkey
where
	subm.SubmissionKey = {submissionKey}
";
					return TrsGenericConnectCommand<IList<EctdApplication>>(
						"Query",
						CommandType.Text,
						query,
						FindDelegate)?.SingleOrDefault();
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetApplicationBySubmissionKey threw exception: ", ex);
					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetApplicationBySubmissionKey threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public EctdApplication GetEctdApplicationObject(object param)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetEctdApplicationObject");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdApplicationObject"))
			{
				try
				{
					string query;
					long aKey = 0;
					string aName = null;

					// A string is looked up as a name among non-deleted applications; anything
					// else is converted to a key and looked up with no IsDeleted filter. A null
					// param is not a string, and Convert.ToInt64(null) gives 0, so it searches for
					// key 0. The string "42" is looked up as a name, not a key.
					if (param is string)
					{
						aName = Convert.ToString(param);
					}
					else
					{
						aKey = Convert.ToInt64(param);
					}

					// This placeholder is always replaced, either by the first row found or by
					// null.
					EctdApplication ectdApplication = new EctdApplication();
					if (aName == null)
					{
						query = string.Format(@"select * from ectd_application where applicationkey = {0}", aKey);
						ectdApplication = TrsGenericConnectCommand<IList<EctdApplication>>(
							"Query",
							CommandType.Text,
							query,
							FindDelegate)?.FirstOrDefault();
					}
					else
					{
						query = @"select * from ectd_application where applicationname = ? and IsDeleted = 0";
						ectdApplication = TrsGenericConnectCommand1Param<IList<EctdApplication>, string>(
								"Query",
								CommandType.Text,
								query,
								QueryGetEctdApplicationObjectDelegate,
								aName)?.FirstOrDefault();
					}

					return ectdApplication;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetEctdApplicationObject threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetEctdApplicationObject threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public List<EctdApplication> GetEctdApplicationObjectList(List<string> array)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetEctdApplicationObject");

			using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdApplicationObject"))
			{
				try
				{
					string query;
					List<EctdApplication> ectdApplication = new List<EctdApplication>();
					// An empty list returns an empty list without running a query; a null list
					// throws and ends in the catch.
					if (array.Count > 0)
					{
						// Each name is quoted with single quotes doubled, so ["a", "b'c"] gives
						// 'a','b''c'. A null name becomes '' and matches an empty name.
						var names = string.Join(",", array.Select(name => "'" + (name == null ? null : name.Replace("'", "''")) + "'"));
						query = @"select * from ectd_application where applicationname in (" + names + ") and IsDeleted = 0";
						ectdApplication = (List<EctdApplication>)TrsGenericConnectCommand1Param<IList<EctdApplication>, string>(
								"Query",
								CommandType.Text,
								query,
								QueryGetEctdApplicationObjectDelegate,
								names);
					}
					return ectdApplication;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetEctdApplicationObject threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetEctdApplicationObject threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		public DataSet GetInforApplcationByKey(long applicationKey)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside GetInforApplcationByKey");

			using (LogTimerFactory.DatabaseRunTimer(Log, "QueryInforAppliction"))
			{
				try
				{
					DataSet dataSetApplicationRegion = new DataSet();
					// Returns one row per regional template type of the application. Each row has
					// the name, the type, the key, the count of submission and node-group rows,
					// and the status name of the submission with the highest non-deleted sequence
					// number; that status name is null when no custom-status row matches.
					string query = @"SELECT app.ApplicationName, tl.Type, app.ApplicationKey, COUNT(sub.SubmissionKey), (SELECT st.StatusName 
                                FROM ECTD_SUBMISSION sub2
                                LEFT JOIN VELVOVO_CUSTOMSTATUS st ON sub2.Status = st.CustomStatusKey
                                WHERE sub2.ApplicationKey = app.ApplicationKey
                                AND sub2.SequenceNumber = (
                                        SELECT MAX(sub3.SequenceNumber)
                                        FROM ECTD_SUBMISSION sub3
                                        WHERE sub3.ApplicationKey = app.ApplicationKey
                                        AND sub3.IsDeleted = 0
                                    )
                                )
                            FROM ECTD_APPLICATION app INNER JOIN ECTD_SUBMISSION sub ON app.ApplicationKey = sub.ApplicationKey
                            INNER JOIN ECTD_NODEGROUP ng ON sub.SubmissionKey = ng.SubmissionKey
                            INNER JOIN ECTD_TEMPLATE tl ON ng.TemplateKey = tl.TemplateKey
                            WHERE app.IsDeleted = 0 AND sub.IsDeleted = 0 AND tl.Category = 'REGIONAL'
                            AND app.ApplicationKey = ?
                            GROUP BY app.ApplicationKey, app.ApplicationName, tl.Type";
					// The key is handed to QueryInforApplictionDelegate, which binds it to the
					// single ? marker.
					return TrsGenericConnectCommand1Param<DataSet, long>(
						"QueryInforAppliction",
						CommandType.Text,
						query,
						QueryInforApplictionDelegate,
						applicationKey);
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("GetInforApplcationByKey threw exception: ", ex);

					CustomErrorDetail customErrorDetail = new CustomErrorDetail("QueryInforApplictionDelegate threw exception", ex.Message);
					throw new Exception(customErrorDetail.ErrorString);
				}
			}
		}

		protected DataSet QueryInforApplictionDelegate(ITrsDbCommand readCommand, long applicationKey)
		{
			if (Log.IsDebugEnabled)
				Log.Debug("Inside QueryInforApplictionDelegate");

			using (LogTimerFactory.DatabaseRunTimer(Log, "QueryInforApplictionDelegate"))
			{
				try
				{
					DataSet dataSet = new DataSet();

					// Bound as BigInt; OleDb parameters are positional, so this one fills the only
					// ? marker.
					readCommand.Parameters.Add("ApplicationKey", OleDbType.BigInt, 0, "ApplicationKey").Value = applicationKey;

					IDataReader reader = readCommand.ExecuteReader();

					DataTable dataTable = new DataTable("InforApplication");
					// DataTable.Load reads every row from the reader into the InforApplication
					// table, which becomes the only table of the returned set.
					dataTable.Load(reader);

					dataSet.Tables.Add(dataTable);

					return dataSet;
				}
				catch (Exception ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error("QueryInforApplictionDelegate threw exception: ", ex);
					throw;
				}
			}
		}

		#endregion
	}
}
