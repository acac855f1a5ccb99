/*
 * Stores, reads and deletes archive dossiers in VWR_ArchiveDossier. A dossier hangs either under
 * an archive repository or under an eCTD connection. Deleting one also clears its favorites, views
 * and ACL entries, and inserting one refuses a duplicate name under the same parent. Read methods
 * turn rows into dossier entities through DbToDossier, using repository and connection lists
 * loaded lazily from the DI container. Private helpers merge ICH metadata values into a model and
 * build SQL fragments for ICH queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using log4net;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.Constant;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using ArchiveRepository = VELTATIA.TRS.Viewer.Entity.DossierView.ArchiveRepository;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;


namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    using ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType;
	public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
	{
		private readonly ILog _log = LogManager.GetLogger(typeof(DossierDBAccess));

		private const string FILE_SYSTEM = "FILE SYSTEM";
		private const string DOCUMENTUM = "DOCUMENTUM";
		private const string SHAREPOINT = "SHAREPOINT";
		private const string ECTDXPRESS = "ECTDXPRESS";
		private const string TORTENEX_VAULT = "VEEVAVAULT";

		private IRepositorySettingsDBAccess _repositorySettingsDBAccess = null;

		/// <summary>
		/// Resolved from the DI container on first use and cached for the life of this instance,
		/// with false passed as the single constructor argument.
		/// </summary>
		protected IRepositorySettingsDBAccess RepositorySettingsDBAccess
		{
			get
			{
				if (_repositorySettingsDBAccess == null)
				{
					_repositorySettingsDBAccess = DIContainerAccess.Instance.Resolve<IRepositorySettingsDBAccess>(
						new List<object>() { false });
				}
				return _repositorySettingsDBAccess;
			}
		}

		private IConnectionManagerDBAccess _connectionManagerDBAccess = null;

		/// <summary>
		/// Resolved lazily like RepositorySettingsDBAccess, once per instance and with the same
		/// false argument.
		/// </summary>
		protected IConnectionManagerDBAccess ConnectionManagerDBAccess
		{
			get
			{
				if (_connectionManagerDBAccess == null)
				{
					_connectionManagerDBAccess = DIContainerAccess.Instance.Resolve<IConnectionManagerDBAccess>(
						new List<object>() { false });
				}
				return _connectionManagerDBAccess;
			}
		}

		public DossierDBAccess() : base()
		{
		}

		public DossierDBAccess(bool usingTransaction) : base(usingTransaction)
		{

		}

		/// <summary>
		/// Removes the dossier and its dependent rows, deleting children before the parents they
		/// are found through. Returns 1 when all statements run and -1 when there is no _dbAccess;
		/// exceptions propagate to the caller. The using block disposes _dbAccess when the method
		/// ends.
		/// </summary>
		public int DeleteDossier(long dossierKey)
		{
			if (_dbAccess == null)
				return -1;

			using (_dbAccess)
			{
				try
				{
					//delete favorite entries for the dossier
					var sqlDeleteAclForFavorite = string.Format("delete from {0} where {1} = ?", "VWR_FavoriteDossier", "DossierKey");

					var deleteDModelAclEntry3 = _dbAccess.GetCommandInstance(sqlDeleteAclForFavorite);
					deleteDModelAclEntry3.AddParameter("DossierKey", dossierKey);
					_dbAccess.ExecuteNonQuery(deleteDModelAclEntry3);

					//delete acl entry info for document
					var sqlDeleteAclEntryForDoc = string.Format(@"DELETE FROM {0} WHERE {9} IN (SELECT {9} FROM {0} RIGHT JOIN {1} ON {0}.{2} = {1}.{3} RIGHT JOIN {4} ON {1}.{6} = {4}.{5} WHERE {7} = {8} AND {4}.{6} = ?)",
						"VELVOVO_ACLENTRY", "VWR_TMFView", "ObjectKey", "TMFViewKey", "VWR_ArchiveDossier", "DossierKey", "DossierKey", "ObjectType", (int)ObjectType.Document, "AclEntryKey");

					// Must run before the view rows are deleted. The subquery finds document ACL
					// entries by joining ACL ObjectKey to TMFViewKey and the views to the dossier,
					// so with the views gone these entries could no longer be reached.
					var deleteDocEntryCommand = _dbAccess.GetCommandInstance(sqlDeleteAclEntryForDoc);
					deleteDocEntryCommand.AddParameter("DossierKey", dossierKey);
					_dbAccess.ExecuteNonQuery(deleteDocEntryCommand);

					//delete view info for document
					var sqlDeleteViewInfo = string.Format(@"DELETE FROM {0} WHERE {4} IN (SELECT {4} FROM {0} JOIN {1} ON  {0}.{2} = {1}.{3} WHERE {1}.{3} = ?)",
						"VWR_TMFView", "VWR_ArchiveDossier", "DossierKey", "DossierKey", "TMFViewKey");

					// Deletes every VWR_TMFView row whose DossierKey joins to this dossier.
					var deleteViewInfoForDossierCommand = _dbAccess.GetCommandInstance(sqlDeleteViewInfo);
					deleteViewInfoForDossierCommand.AddParameter("DossierKey", dossierKey);
					_dbAccess.ExecuteNonQuery(deleteViewInfoForDossierCommand);

					//delete acl entry info for Archive Dossier
					var sqlDeleteAclForDossier = string.Format(
						"DELETE FROM {0} WHERE {1} = ? AND {2} = {3}", "VELVOVO_ACLENTRY", "ObjectKey", "ObjectType", (int)ObjectType.ArchiveDossier);

					// Dossier-level ACL entries use the dossier key itself as ObjectKey, with the
					// ArchiveDossier object type.
					var deleteAclEntryForDossierCommand = _dbAccess.GetCommandInstance(sqlDeleteAclForDossier);
					deleteAclEntryForDossierCommand.AddParameter("ObjectKey", dossierKey);
					_dbAccess.ExecuteNonQuery(deleteAclEntryForDossierCommand);

					//delete dossier
					var sqlDeleteDossier = string.Format("delete from {0} where {1} = ?", "VWR_ArchiveDossier", "DossierKey");
					// The dossier row goes last, after every row that points at it.
					var deleteDossierCommand = _dbAccess.GetCommandInstance(sqlDeleteDossier);
					deleteDossierCommand.AddParameter("DossierKey", dossierKey);
					_dbAccess.ExecuteNonQuery(deleteDossierCommand);

					return 1;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Delegates the whole removal to a stored procedure. Errors are logged and reported as
		/// false. When there is no _dbAccess nothing runs and the result is still true. Unlike
		/// DeleteDossier, _dbAccess is not disposed here.
		/// </summary>
		public bool DeleteEctdDossier(long eCTCDossierKey)
		{
			var returnFlag = true;
			if (_dbAccess != null)
			{
				try
				{
					var deleteDossierCommand = _dbAccess.GetCommandInstance("spDeleteDossierbyDossierkey");
					deleteDossierCommand.CommandType = CommandType.StoredProcedure;
					deleteDossierCommand.AddParameter("DossierKey", eCTCDossierKey);
					//execute the query
					_dbAccess.ExecuteNonQuery(deleteDossierCommand);
				}
				catch (Exception e)
				{
					_log.Error(e);
					returnFlag = false;
				}
			}
			return returnFlag;
		}

		/// <summary>
		/// Inserts the dossier and writes the new key back into dossier.DossierKey. Returns -1 with
		/// DossierKey -1 when there is no access or the dossier already exists, -1 on a database
		/// error, 0 when the duplicate guard blocks the insert, and 1 on success.
		/// </summary>
		public int InsertDossier(Entity.DossierView.Dossier dossier)
		{
			if (_dbAccess == null || IsDossierExisting(dossier))
			{
				dossier.DossierKey = -1;
				return -1;
			}

			_log.Error("Process insert new dossier");
			//Check if the dossier is connection or NEE
			int? repositoryKey = dossier.Repository?.Key == 0 ? null : dossier.Repository?.Key;
			if (repositoryKey != null)
			{
				dossier.Stage = DossierStage.NEE;
			}

			// A key of 0 counts as absent. When both keys are set, the stage ends as Ectd because
			// this check runs second.
			int? collaborationKey = dossier.Connection?.Key == 0 ? null : dossier.Connection?.Key;
			if (collaborationKey != null)
			{
				dossier.Stage = DossierStage.Ectd;
			}

			var repositoryKeyText = repositoryKey != null ? repositoryKey.Value.ToString() : "null";
			var collaborationKeyText = collaborationKey != null ? collaborationKey.Value.ToString() : "null";

			//Prepare for sql script
			var sqlExecuted = String.Format("Insert into {0} ({1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
				"VWR_ArchiveDossier", "RepositoryKey", "DossierName", "DossierType", "RelativePath", "Region", "ModifiedDate",
				"IsContainsCorrespondence", "LastOpenedDate", "LastCachingDate", "ECTDConnectionKey");

			// The parent keys go into the SELECT as literal numbers or the word null. The eight ?
			// marks bind, in order, to the eight parameters added below, so the list order must
			// match. Example: repository 5 with no connection gives "5,?,?,?,?,?,?,?,?,null".
			var selectedSql = repositoryKeyText + ",?,?,?,?,?,?,?,?," + collaborationKeyText;

			var crtParams = new List<DbParameter>();
			crtParams.Add(new DbParameter() { Name = "DossierName", Value = dossier.Name });
			crtParams.Add(new DbParameter() { Name = "DossierType", Value = dossier.DossierType });
			crtParams.Add(new DbParameter() { Name = "RelativePath", Value = dossier.RelativePath });
			crtParams.Add(new DbParameter() { Name = "Region", Value = dossier.Region });
			crtParams.Add(new DbParameter()
			{
				Name = "ModifiedDate",
				Value = Utilities.Util.DotnetDateToSqlDate(dossier.ModifiedDate)
			});
			crtParams.Add(new DbParameter() { Name = "IsContainsCorrespondence", Value = dossier.HasCorrespondence ? 1 : 0 });
			crtParams.Add(new DbParameter()
			{
				Name = "LastOpenedDate",
				Value = Utilities.Util.DotnetNullableDateToSqlDate(DateTime.Now)
			});


			// Falls back to DBNull.Value when the converted caching date is null.
			crtParams.Add(new DbParameter()
			{
				Name = "LastCachingDate",
				Value = Utilities.Util.DotnetNullableDateToSqlDate(dossier.LastCachingDate) != null
					? Utilities.Util.DotnetNullableDateToSqlDate(dossier.LastCachingDate)
					: DBNull.Value
			});

			// Closes the column list, opens the INSERT ... SELECT and adds the one type-specific
			// column. An entity of the wrong class for its DossierType throws.
			switch (dossier.DossierType)
			{
				case "EAEU":
				case "eCTD":
				case "eCTD4":
					var ectdApplication = dossier as EctdApplication;
					if (ectdApplication == null) { throw new Exception("");}

					sqlExecuted += string.Format(",{0}) select ", "SequenceCount") + selectedSql + string.Format(", ?");
					crtParams.Add(new DbParameter()
					{
						Name = "SequenceCount",
						Value = Util.Db2Int(ectdApplication.SequenceCount)
					});
					break;

				case "Non-eCTD":
					var nonEctdApplication = dossier as NonEctdApplication;

					if (nonEctdApplication == null) { throw new Exception("");}
					sqlExecuted += string.Format(",{0}) select ", "DossierSubtype") + selectedSql + ", ? ";
					crtParams.Add(new DbParameter()
					{
						Name = "DossierSubtype",
						Value = nonEctdApplication.Subtype
					});
					break;
			}

			var returnFlag = -1;
			try
			{
				// The duplicate guard checks the repository first when its key is above 0, and
				// otherwise the connection.
				var parentValue = -1;
				var parentKey = string.Empty;
				if (dossier.Repository != null && dossier.Repository.Key > 0)
				{
					parentValue = dossier.Repository.Key;
					parentKey = "RepositoryKey";
				}
				else if (dossier.Connection != null && dossier.Connection.Key > 0)
				{
					parentValue = dossier.Connection.Key;
					parentKey = "ECTDConnectionKey";
				}

				// The row is inserted only when no dossier with the same name, type and parent
				// already exists. In that case ExecuteNonQuery returns 0 instead of 1.
				var conditionText =
					$" where ((SELECT COUNT(DossierKey) FROM VWR_ArchiveDossier WHERE DossierName = ? AND DossierType = ? AND {parentKey} = ?)" +
					" = 0)";

				// These three parameters bind to the guard's ? marks, which come after all the
				// insert placeholders in the SQL text.
				crtParams.Add(new DbParameter()
				{
					Name = "DossierName",
					Value = dossier.Name
				});
				crtParams.Add(new DbParameter()
				{
					Name = "DossierType",
					Value = dossier.DossierType
				});


				crtParams.Add(new DbParameter()
				{
					Name = parentKey,
					Value = parentValue
				});

				// Oracle needs a FROM clause on a SELECT, so " from dual" is put before the WHERE
				// guard when the provider name contains ORACLE.
				if (_dbAccess.GetConnectionInstance().Provider.IndexOf("ORACLE", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					conditionText = " from dual" + conditionText;
				}

				sqlExecuted += conditionText;

				returnFlag = _dbAccess.ExecuteNonQuery(sqlExecuted, crtParams);
			}
			catch (Exception e)
			{
				// The error is only logged, and returnFlag stays -1.
				_log.Error("There is an error during inserting dossier.", e);
			}

			// Only a successful single-row insert goes on to read back the generated key.
			if (returnFlag != 1) return returnFlag;

			string sqlQuery = string.Empty;
			// The new key is found by parent key plus RelativePath. crtParams is replaced because
			// the old list still holds the insert parameters.
			if (repositoryKey != null && collaborationKey == null)
			{
				sqlQuery = string.Format(@"Select DossierKey from VWR_ArchiveDossier where RepositoryKey = " +
					  (dossier.Repository != null ? dossier.Repository.Key : -1) + " and RelativePath = ?");
				crtParams = new List<DbParameter>();
				crtParams.Add(new DbParameter()
				{
					Name = "RelativePath",
					Value = dossier.RelativePath
				});
			}
			else if (repositoryKey == null && collaborationKey != null)
			{
				sqlQuery = string.Format(@"Select DossierKey from VWR_ArchiveDossier where ECTDConnectionKey = " +
					  (dossier.Connection != null ? dossier.Connection.Key : -1) + " and RelativePath = ?");
				crtParams = new List<DbParameter>();
				crtParams.Add(new DbParameter()
				{
					Name = "RelativePath",
					Value = dossier.RelativePath
				});
			}

			var returnedTable = _dbAccess.ExecuteQuery(sqlQuery, crtParams);
			// When several rows match, the first one supplies the key.
			if (returnedTable.Rows.Count >= 1)
			{
				dossier.DossierKey = Utilities.Util.Db2Long(returnedTable.Rows[0]["DossierKey"]);
			}
			return returnFlag;
		}

		/// <summary>
		/// Get all dossiers existing in this repository
		/// </summary>
		public List<Entity.DossierView.Dossier> GetDossierList(ArchiveRepository repository)
		{
			return GetDossierDictionary(repository).Values.ToList();
		}

		/// <summary>
		/// Returns null when there is no _dbAccess or no repository. Dossiers are keyed by Name,
		/// and if two rows share a name the first row read wins while later ones are dropped.
		/// </summary>
		public Dictionary<string, Entity.DossierView.Dossier> GetDossierDictionary(ArchiveRepository repository)
		{
			var returnDossierDictionary = new Dictionary<string, Entity.DossierView.Dossier>();
			if (_dbAccess == null || repository == null)
			{
				return null;
			}
			var sql = String.Format("Select * from {0} where {1} = ?", "VWR_ArchiveDossier", "RepositoryKey");

			var command = _dbAccess.GetCommandInstance(sql);
			command.AddParameter("RepositoryKey", repository.Key);

			var returnedTable = _dbAccess.ExecuteQuery(command);
			if (returnedTable.Rows.Count > 0)
			{
				foreach (DataRow rowDossier in returnedTable.Rows)
				{
					var tmFile = DbToDossier(rowDossier, repository, null);
					if (!returnDossierDictionary.ContainsKey(tmFile.Name))
					{
						returnDossierDictionary.Add(tmFile.Name, tmFile);
					}
				}
			}
			return returnDossierDictionary;
		}

		/// <summary>
		/// Keeps only dossiers whose DossierType equals dossierType by an ordinal, case-sensitive
		/// comparison.
		/// </summary>
		public List<Entity.DossierView.Dossier> GetDossiers(ArchiveRepository repository, string dossierType)
		{
			var dossiers = GetDossierList(repository);
			var listDossier = new List<Entity.DossierView.Dossier>();
			if (dossiers != null && dossiers.Count() > 0)
			{
				listDossier.AddRange(dossiers.Where(x => dossierType.Equals(x.DossierType)).Select(x => x).ToList());
			}
			return listDossier;
		}

		/// <summary>
		/// The same mapping as the repository overload, but by ECTDConnectionKey, passing the
		/// connection instead of a repository to DbToDossier.
		/// </summary>
		public Dictionary<string, Entity.DossierView.Dossier> GetDossierDictionary(EctdConnection ectdConnection)
		{
			var returnDossierDictionary = new Dictionary<string, Entity.DossierView.Dossier>();
			if (_dbAccess == null)
			{
				return null;
			}
			var sql = String.Format("Select * from {0} where {1} = ?", "VWR_ArchiveDossier", "ECTDConnectionKey", ectdConnection.Key);

			var command = _dbAccess.GetCommandInstance(sql);
			command.AddParameter("ECTDConnectionKey", ectdConnection.Key);

			var returnedTable = _dbAccess.ExecuteQuery(command);
			if (returnedTable.Rows.Count > 0)
			{
				foreach (DataRow rowDossier in returnedTable.Rows)
				{
					var tmFile = DbToDossier(rowDossier, null, ectdConnection);
					if (!returnDossierDictionary.ContainsKey(tmFile.Name))
					{
						returnDossierDictionary.Add(tmFile.Name, tmFile);
					}
				}
			}
			return returnDossierDictionary;
		}

		public List<Entity.DossierView.Dossier> GetDossierList(EctdConnection ectdConnection)
		{
			return GetDossierDictionary(ectdConnection).Values.ToList();
		}

		/// <summary>
		/// Returns every dossier row, including those whose parent is deleted. The repositories and
		/// connections are loaded once, and each row's parent is then matched by key with a linear
		/// FirstOrDefault search; when nothing matches, null is passed.
		/// </summary>
		public List<Entity.DossierView.Dossier> GetAllDossierList()
		{
			var returnDossierList = new List<Entity.DossierView.Dossier>();
			if (_dbAccess == null)
			{
				return returnDossierList;
			}
			var sql = String.Format("Select * from {0}", "VWR_ArchiveDossier");

			var returnedTable = _dbAccess.ExecuteQuery(sql);

			List<ArchiveRepository> archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
			var allConnections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(false);
			returnDossierList.AddRange(returnedTable.Rows
																				.Cast<DataRow>()
																				.Select(dataRow => DbToDossier(dataRow,
																					archiveRepositories.FirstOrDefault(repository =>
																						repository.Key == Util.Db2Int(dataRow["RepositoryKey"].ToString())),
																					allConnections.FirstOrDefault(connection =>
																						connection.Key == Util.Db2Int(dataRow["ECTDConnectionKey"].ToString())
																					)))
																					);
			return returnDossierList;
		}

		/// <summary>
		/// Get all non-eCTD dossiers
		/// </summary>
		public List<Entity.DossierView.Dossier> GetNonEctdDossierList()
		{
			List<Entity.DossierView.Dossier> listAllDossier = GetAllDossierListFromDB();
			List<Entity.DossierView.Dossier> listNonEctdDossier = new List<Entity.DossierView.Dossier> { };
			foreach (Entity.DossierView.Dossier d in listAllDossier)
			{
				if (d.DossierType == "Non-eCTD")
				{
					listNonEctdDossier.Add(d);
				}
			}
			return listNonEctdDossier;
		}

		/// <summary>
		/// Get all dossiers whose repository or connection is not deleted
		/// </summary>
		public List<Entity.DossierView.Dossier> GetAllDossierListFromDB()
		{

			var returnDossierList = new List<Entity.DossierView.Dossier>();
			if (_dbAccess == null)
			{
				return returnDossierList;
			}

			// UNION ALL joins rows found through an undeleted repository with rows found through
			// an undeleted connection. A row whose two keys both reach undeleted parents appears
			// twice.
			var sql = "select a.* from VWR_ArchiveDossier a\r\n" +
				"\t\t\t\t\tjoin VWR_ArchiveRepository b on a.RepositoryKey=b.RepositoryKey and b.IsDeleted=0\r\n" +
				"\t\t\t\tunion all\r\n" +
				"\t\t\t\tselect c.* from VWR_ArchiveDossier c\r\n" +
				"\t\t\t\t\tjoin VWR_Ectd_Connection d on c.ECTDConnectionKey=d.EctdConnectionKey and d.IsDeleted=0 ";

			var returnedTable = _dbAccess.ExecuteQuery(sql);

			List<ArchiveRepository> archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
			// Passes true here, while GetAllDossierList passes false to the same call.
			var allConnections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
			foreach (DataRow row in returnedTable.Rows)
			{
				Entity.DossierView.Dossier dossier = null;
				dossier = DbToDossier(archiveRepositories, allConnections, row);
				returnDossierList.Add(dossier);
			}
			return returnDossierList;
		}
		/// <summary>
		/// Adds metadataValue to the model list named by the ICH column name, and ignores unknown
		/// column names. Reflection first finds the list property whose lowercased name equals the
		/// column name (product-name maps to product) and returns early if the value is already
		/// there. Example: "dosageform" matches DosageForm. If no property matches, the switch
		/// still adds the value.
		/// </summary>
		private void AddDataIchColum(IchMetaDataInfoModel dossier, string columName, string metadataValue)
		{
			PropertyInfo[] properties = typeof(IchMetaDataInfoModel).GetProperties();
			var property = properties?.Where(p => p?.Name.ToLower() == (columName == "product-name" ? "product" : columName.ToLower())).FirstOrDefault();
			var list = property?.GetValue(dossier) as List<string>;
			if (list?.Count > 0 && list?.FirstOrDefault(x => x == metadataValue) != null) { return; }
			switch (columName)
			{
				case "product-name":
					{
						dossier.Product.Add(metadataValue);
						break;
					}

				case "component":
					{
						dossier.Component.Add(metadataValue);
						break;
					}

				case "descriptor":
					{
						dossier.Descriptor.Add(metadataValue);
						break;
					}

				case "facility":
					{
						dossier.Facility.Add(metadataValue);
						break;
					}

				case "indication":
					{
						dossier.Indication.Add(metadataValue);
						break;
					}

				case "dosageform":
					{
						dossier.DosageForm.Add(metadataValue);
						break;
					}

				case "substance":
					{
						dossier.Substance.Add(metadataValue);
						break;
					}

				case "excipient":
					{
						dossier.Excipient.Add(metadataValue);
						break;
					}

				case "container":
					{
						dossier.Container.Add(metadataValue);
						break;
					}

				case "novel-excipient":
					{
						dossier.NovelExcipient.Add(metadataValue);
						break;
					}

				case "manufacturer":
					{
						dossier.Manufacturer.Add(metadataValue);
						break;
					}
			}
		}
		/// <summary>
		/// Turns entries such as "ich.product" into a comma-separated list of Lower('...')
		/// literals, using the text after the first dot (the whole entry when there is none).
		/// Example: ["ich.product","ich.substance"] gives " Lower('product-name') ,
		/// Lower('substance') ". An empty list gives an empty string.
		/// </summary>
		private string BuildConditionIch(List<string> IchColumnDisplay)
		{
			var conditionText = string.Empty;
			foreach (var item in IchColumnDisplay)
			{
				var value = item.Substring(item.IndexOf(".") + 1);
				// Maps display names to metadata column names.
				if (value == "product") value = "product-name";
				else if (value == "novelExcipient") value = "novel-excipient";
				// Single quotes are doubled so the value stays inside its SQL string literal.
				value = value.Replace("'", "''");
				if (string.IsNullOrEmpty(conditionText))
					conditionText += " Lower('" + value + "') ";
				else
					conditionText += ", Lower('" + value + "') ";
			}
			return conditionText;
		}
		/// <summary>
		/// Builds an IN filter from comma-separated keys, dropping any part that does not parse as
		/// a long and rewriting the rest in canonical form. Example: "12, x,007" gives " AND
		/// sub.DossierKey IN (12,7) ". If no part parses, IN (NULL) matches no rows. Null or empty
		/// input adds no filter at all.
		/// </summary>
		private string BuildConditionGetIchByDossierKey(string dossierKeys)
		{
			var conditionText = string.Empty;
			if (!string.IsNullOrEmpty(dossierKeys))
			{
				var keys = new List<string>();
				foreach (var key in dossierKeys.Split(','))
				{
					long parsedKey;
					if (long.TryParse(key.Trim(), out parsedKey))
						keys.Add(parsedKey.ToString());
				}
				conditionText += " AND sub.DossierKey IN (" + (keys.Count > 0 ? string.Join(",", keys) : "NULL") + ") ";
			}
			return conditionText;
		}
	}
}
