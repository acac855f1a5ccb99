/*
 * Reads dossier lists and their indexed submission metadata for the viewer's dossier and advanced
 * search screens. Every method goes through the shared _dbAccess session and returns an empty list
 * when that session is null. Table and column names are filled in by string.Format, while the user
 * key, dossier names and regions go in as "?" parameters bound in order. Metadata rows are folded
 * per dossier into IchMetaDataInfoModel items and then projected into sorted, comma-joined values.
 * Dossier rows become Dossier objects through DbToDossier, using repository and connection lists
 * loaded once per call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Report;
using log4net;
using VELTATIA.TRS.Viewer.Utilities;
using Microsoft.CSharp.RuntimeBinder;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        /// <summary>
        /// Returns an empty list without querying when no column list is given. The query keeps
        /// only attributes whose lower-cased name is in the list and whose value is not the text
        /// [NULL]; GROUP BY drops repeated values of one attribute within a submission.
        /// </summary>
        public List<IchMetaDataInfoModel> GetAllDossierListFromDBWithProductName(List<string> IchColumnDisplay = null, string dossierKeys = null)
        {
            var lst = new List<IchMetaDataInfoModel>();
            if (IchColumnDisplay == null) return lst;
            {
                try
                {
                    if (_dbAccess == null) return lst;

                    var StrSqlString = string.Format(@"select sub.DossierKey,b.AttrnameKey, b.AttrName, m.value, sub.SubmissionKey, sub.SequenceNumber from {0} sub " //VWR_Indx_Submission
                        + "LEFT JOIN {1} m ON sub.SubmissionKey = m.SubmissionKey LEFT JOIN {2} b ON m.AttrNameKey = b.AttrNameKey " //VWR_Indx_Metadata, VWR_Indx_AttributeName
                            + "where " + " " +" Lower(b.AttrName) In ( " + BuildConditionIch(IchColumnDisplay) + ") "
                        + "and m.Value <> '[NULL]' " +BuildConditionGetIchByDossierKey(dossierKeys) +" GROUP BY m.value , sub.DossierKey ,b.AttrName,  sub.SubmissionKey, sub.SequenceNumber, b.AttrnameKey ORDER BY sub.DossierKey ",
                        "VWR_Indx_Submission",
                        "VWR_Indx_Metadata", "VWR_Indx_AttributeName");

                    var proSet = _dbAccess.ExecuteQuery(StrSqlString);

                    // Rows are grouped by dossier key through a linear search of the list, so each
                    // dossier gets one item that AddDataIchColum fills attribute by attribute.
                    foreach (DataRow pr in proSet.Rows)
                    {
                        var dossierKey = Util.Db2Long(pr["DossierKey"].ToString());
                        var exitsItem = lst.FirstOrDefault(x => x.DossierKey == dossierKey);
                        var nameAttri = pr["AttrName"].ToString();
                        var value = pr["Value"].ToString();
                        var subKey = Util.Db2Long(pr["SubmissionKey"].ToString());
                        if (exitsItem != null)
                        {
                            AddDataIchColum(exitsItem, nameAttri, value);
                        }
                        else
                        {
                            exitsItem = new IchMetaDataInfoModel();
                            exitsItem.DossierKey = dossierKey;
                            AddDataIchColum(exitsItem, nameAttri, value);
                            lst.Add(exitsItem);
                        }
                    }
                    if (lst != null && lst.Count >0)
                    {
                        // Each item becomes a new model holding only the dossier key and the
                        // joined metadata. Each collection is sorted and comma-joined, so Product
                        // values B and A give "A,B"; an empty collection gives null.
                        lst = lst.Select(x => new IchMetaDataInfoModel
                        {
                            DossierKey = x.DossierKey,
                            IchMetadata = new IchMetadata
                            {
                                Component = x.Component.Any() ? string.Join(",", x.Component.OrderBy(o => o)) : null,
                                Container = x.Container.Any() ? string.Join(",", x.Container.OrderBy(o => o)) : null,
                                Descriptor = x.Descriptor.Any() ? string.Join(",", x.Descriptor.OrderBy(o => o)) : null,
                                DosageForm = x.DosageForm.Any() ? string.Join(",", x.DosageForm.OrderBy(o => o)) : null,
                                Excipient = x.Excipient.Any() ? string.Join(",", x.Excipient.OrderBy(o => o)) : null,
                                Facility = x.Facility.Any() ? string.Join(",", x.Facility.OrderBy(o => o)) : null,
                                Indication = x.Indication.Any() ? string.Join(",", x.Indication.OrderBy(o => o)) : null,
                                Manufacturer = x.Manufacturer.Any() ? string.Join(",", x.Manufacturer.OrderBy(o => o)) : null,
                                NovelExcipient = x.NovelExcipient.Any() ? string.Join(",", x.NovelExcipient.OrderBy(o => o)) : null,
                                Product = x.Product.Any() ? string.Join(",", x.Product.OrderBy(o => o)) : null,
                                Substance = x.Substance.Any() ? string.Join(",", x.Substance.OrderBy(o => o)) : null,
                            },
                        }).ToList();
                    }
                    return lst;
                }
                catch (Exception exception)
                {
                    // On failure the error is only logged, and the return below hands back
                    // whatever the list holds at that point.
                    _log.Error(exception);
                }

                return lst;
            }
        }

        /// <summary>
        /// Turns a comma-separated key list into one or more IN lists joined by OR. Entries are
        /// trimmed, and any that do not parse as a long are dropped, so only numbers reach the SQL
        /// text. While more than 1000 keys remain, 999 are taken at a time, and the rest go into a
        /// last list. So 2500 keys give lists of 999, 999 and 502, and exactly 1000 keys give one
        /// list.
        /// </summary>
        private string BuildDossierKeysCondition(string dossierKeys)
        {
            string condition = string.Empty;
            try
            {
                var convertListIDString = dossierKeys.Split(',').Select(k => k.Trim()).Where(k => long.TryParse(k, out _)).ToList();
                while (convertListIDString.Count > 0)
                {
                    if (convertListIDString.Count > 1000)
                    {
                        condition = condition +  (string.IsNullOrEmpty(condition) ? " sub.DossierKey in ( " : " OR sub.DossierKey in ( ") + string.Join(",", convertListIDString.ToArray(), 0, 999) + " ) ";
                        convertListIDString.RemoveRange(0, 999);
                    }
                    else
                    {
                        condition = condition + (string.IsNullOrEmpty(condition) ? " sub.DossierKey in ( " : " OR sub.DossierKey in ( ") + string.Join(",", convertListIDString.ToArray(), 0, convertListIDString.Count) + " ) ";
                        convertListIDString.RemoveRange(0, convertListIDString.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                // If anything above throws, the input text goes unchanged into a single IN list.
                return " sub.DossierKey in ( " + dossierKeys + " ) ";
            }

            // The whole condition is wrapped in parentheses so that the OR terms stay grouped
            // before the AND that follows in the caller.
            return " ( " + condition + " ) ";
        }

        /// <summary>
        /// Works like GetAllDossierListFromDBWithProductName, but reads every attribute of the
        /// given dossiers and also records each value per submission for the advanced search
        /// screen.
        /// </summary>
        public List<IchMetaDataInfoModel> GetDossiersDBMetaData(string dossierKeys)
        {
            var lst = new List<IchMetaDataInfoModel>();
            {
                try
                {
                    if (_dbAccess == null) return lst;

                    var StrSqlString = string.Format(@"select sub.DossierKey,b.AttrnameKey, b.AttrName, m.value, sub.SubmissionKey from {0} sub " //VWR_Indx_Submission
                        + "LEFT JOIN {1} m ON sub.SubmissionKey = m.SubmissionKey LEFT JOIN {2} b ON m.AttrNameKey = b.AttrNameKey " //VWR_Indx_Metadata, VWR_Indx_AttributeName
                            + "WHERE "+ BuildDossierKeysCondition(dossierKeys) 
                            +" AND m.Value <> '[NULL]' "
                            + " GROUP BY m.value , sub.DossierKey ,b.AttrName,  sub.SubmissionKey, b.AttrnameKey ORDER BY sub.DossierKey ",
                        "VWR_Indx_Submission",
                        "VWR_Indx_Metadata", "VWR_Indx_AttributeName");

                    var proSet = _dbAccess.ExecuteQuery(StrSqlString);

                    foreach (DataRow pr in proSet.Rows)
                    {
                        var dossierKey = Util.Db2Long(pr["DossierKey"].ToString());
                        var nameAttri = pr["AttrName"].ToString();
                        var value = pr["Value"].ToString();
                        var subKey = Util.Db2Long(pr["SubmissionKey"].ToString());
                        var exitsItem = lst.FirstOrDefault(x => x.DossierKey == dossierKey);
                        if (exitsItem != null)
                        {
                            AddDataIchColum(exitsItem, nameAttri, value); //Format for Dossier Searching UI

                            // The first row of a submission creates its sequence entry, holding
                            // that row's attribute key and value; later rows of the same
                            // submission append to it. For example, rows (D1, S10, a1), (D1, S10,
                            // a2) and (D1, S11, a1) give D1 with S10 holding a1 and a2, and S11
                            // holding a1.
                            if (exitsItem.MetaDataInfoBySequences?.FirstOrDefault(w => w.SequenceKey == subKey) == null) //Format for Advanced Searching UI
                            {
                                var sub = new MetaDataInfoBySequence
                                {
                                    SequenceKey = subKey
                                };
                                // The value is added only if the new entry's MetaValues list
                                // exists.
                                sub.MetaValues?.Add(new MetaDataInfo
                                {
                                    MetaKey = Util.Db2Long(pr["AttrNameKey"].ToString()),
                                    MetaValue = value
                                });
                                exitsItem?.MetaDataInfoBySequences?.Add(sub);
                            }
                            else
                            {
                                exitsItem.MetaDataInfoBySequences?.FirstOrDefault(w => w.SequenceKey == subKey)?.MetaValues?.Add(new MetaDataInfo
                                {
                                    MetaKey = Util.Db2Long(pr["AttrNameKey"].ToString()),
                                    MetaValue = value
                                });
                            }
                        }
                        else
                        {
                            // A dossier seen for the first time gets a new item with its first
                            // sequence entry before it joins the list.
                            exitsItem = new IchMetaDataInfoModel();
                            exitsItem.DossierKey = dossierKey;
                            AddDataIchColum(exitsItem, nameAttri, value); //Format for Dossier Searching UI

                            if (exitsItem.MetaDataInfoBySequences?.FirstOrDefault(w => w.SequenceKey == subKey) == null) //Format for Advanced Searching UI
                            {
                                var sub = new MetaDataInfoBySequence
                                {
                                    SequenceKey = subKey
                                };
                                sub.MetaValues?.Add(new MetaDataInfo
                                {
                                    MetaKey = Util.Db2Long(pr["AttrNameKey"].ToString()),
                                    MetaValue = value
                                });
                                exitsItem.MetaDataInfoBySequences.Add(sub);
                            }
                            lst.Add(exitsItem);
                        }
                    }
                    if (lst != null && lst.Count > 0)
                    {
                        // Unlike the other projection, this one carries MetaDataInfoBySequences
                        // over, so the per-submission values survive alongside the joined
                        // IchMetadata.
                        lst = lst.Select(x => new IchMetaDataInfoModel
                        {
                            DossierKey = x.DossierKey,
                            IchMetadata = new IchMetadata
                            {
                                Component = x.Component.Any() ? string.Join(",", x.Component.OrderBy(o => o)) : null,
                                Container = x.Container.Any() ? string.Join(",", x.Container.OrderBy(o => o)) : null,
                                Descriptor = x.Descriptor.Any() ? string.Join(",", x.Descriptor.OrderBy(o => o)) : null,
                                DosageForm = x.DosageForm.Any() ? string.Join(",", x.DosageForm.OrderBy(o => o)) : null,
                                Excipient = x.Excipient.Any() ? string.Join(",", x.Excipient.OrderBy(o => o)) : null,
                                Facility = x.Facility.Any() ? string.Join(",", x.Facility.OrderBy(o => o)) : null,
                                Indication = x.Indication.Any() ? string.Join(",", x.Indication.OrderBy(o => o)) : null,
                                Manufacturer = x.Manufacturer.Any() ? string.Join(",", x.Manufacturer.OrderBy(o => o)) : null,
                                NovelExcipient = x.NovelExcipient.Any() ? string.Join(",", x.NovelExcipient.OrderBy(o => o)) : null,
                                Product = x.Product.Any() ? string.Join(",", x.Product.OrderBy(o => o)) : null,
                                Substance = x.Substance.Any() ? string.Join(",", x.Substance.OrderBy(o => o)) : null,
                            },
                            MetaDataInfoBySequences= x.MetaDataInfoBySequences
                        }).ToList();
                    }
                    return lst;
                }
                catch (Exception exception)
                {
                    _log.Error(exception);
                }

                return lst;
            }
        }

        /// <summary>
        /// Lists every dossier the viewer shows, with a per-user favorite key, the dossier-level
        /// workflow status, a validation count and a multiple-types flag.
        /// </summary>
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetAllDossierListFromDB(long userKey)
        {
            var lst = new List<Entity.DossierView.Dossier>();

            if (_dbAccess == null)
            {
                return lst;
            }
            // Gives 1 when the dossier's submissions carry two or more distinct non-null dossier
            // types, and 0 otherwise.
            var hasMultipleTypes = " (SELECT CASE WHEN COUNT(DISTINCT s2.DossierType) >= 2 THEN 1 ELSE 0 END FROM VWR_INDX_SUBMISSION s2 WHERE s2.DossierKey = x.DossierKey " +
                                   "AND s2.DossierType IS NOT NULL ) AS HasMultipleTypes ";
            // The inner union takes dossiers of non-deleted repositories whose type is not TMF,
            // ignoring case, plus all dossiers of non-deleted Ectd connections. A dossier with a
            // null type is also left out of the first branch, since NULL <> 'TMF' is not true.
            // FavoriteDossier is the dossier key when the user has a favorite row with no TMF view
            // key, and null otherwise. WorkflowStatus comes from the status row with Type 0 and no
            // review sequence or section path, and ValidationStatus is the number of validation
            // rows. Because x.* is selected, every column of the dossier table has to appear in
            // the GROUP BY.
            var StrSqlString =

                string.Format(@"select  x.*, y.DossierKey as FavoriteDossier, z.Status as {17}," +
                              "(Select Count({18}) from {19} where DossierKey = x.DossierKey) as {20}, {21}" +
                              @" from (
					select a.* from {0} a
					join {1} b on a.{2}=b.{3} and b.{4} = 0 and UPPER(a.{10}) <> 'TMF'
					union all
					select c.* from {0} c
					join {5} d on c.{6}=d.{7} and d.{8}=0) x 
					left join (Select DossierKey from {9} 
					where UserKey = ? and TMFViewKey is NULL) y 
					on x.DossierKey= y.DossierKey
					left join {11} z on x.DossierKey= z.{12} and z.{13} = {14} and z.{15} is null and z.{16} is null
					group by x.DossierKey, x.Region, x.DossierType, x.DossierSubType, x.SequenceCount, x.ModifiedDate, x.RepositoryKey, x.DossierName, x.RelativePath, x.Product, x.IsManualClassify, x.EctdConnectionKey, x.IsContainsCorrespondence,
					x.LastOpenedDate, x.LastCachingDate, x.UpdatingBy,y.DossierKey, z.Status, x.UpdatedDate, x.ValidatedDate, x.ValidatedBy, x.Inactive
					order by x.DossierKey	
					",
                    "VWR_ArchiveDossier",
                    "VWR_ArchiveRepository",
                    "RepositoryKey", // x
                    "RepositoryKey", // y
                    "IsDeleted", // y
                    "VWR_Ectd_Connection",
                    "ECTDConnectionKey",
                    "EctdConnectionKey", // z
                    "IsDeleted", // z,
                    "VWR_FavoriteDossier",
                    "DossierType", "VWR_INDX_WORKFLOW_STATUS", "DossierKey", "Type", 0, "ReviewSequence", "SectionPath", "WorkflowStatus",
                    "ValidationKey", "VWR_Indx_ValidateSubmission", "ValidationStatus", hasMultipleTypes);

            IVwrDbCommand command = _dbAccess.GetCommandInstance(StrSqlString);
            // The only "?" is the user key in the favorites join, so this single parameter fills
            // $1.
            command.AddParameter("UserKey", userKey);

            var proSet = _dbAccess.ExecuteQuery(command);

            // Repositories and connections are loaded once here and shared by every DbToDossier
            // call, rather than read per row.
            var arcRepositoryList = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
            var connectionLst = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
            foreach (DataRow pr in proSet.Rows)
            {
                var dossierTemp = DbToDossier(arcRepositoryList, connectionLst, pr);
                lst.Add(dossierTemp);
            }
            return lst;
        }

        /// <summary>
        /// Returns the same dossier list as GetAllDossierListFromDB, without the multiple-types
        /// flag, optionally limited to the regions given.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetAllDossierListForExport(long userKey, string regions = "")
        {
            var lst = new List<Entity.DossierView.Dossier>();

            if (_dbAccess == null)
            {
                return lst;
            }
            var whereConditionForRegion = "";
            var regionValues = new List<string>();
            // Each parsed region gets its own "?" inside an IN list on x.Region, so two regions
            // give where x.Region IN (?,?).
            if (!string.IsNullOrEmpty(regions))
            {
                regionValues = ParseRegionList(regions);
                var placeholders = string.Join(",", regionValues.Select(r => "?"));
                whereConditionForRegion = string.Format(" where x.{0} IN (" + placeholders + ") ", "Region");
            }
            var StrSqlString =

                string.Format(@"select  x.*, y.DossierKey as FavoriteDossier, z.Status as {17}," +
                              "(Select Count({18}) from {19} where DossierKey = x.DossierKey) as {20}" +
                              @" from (
					select a.* from {0} a
					join {1} b on a.{2}=b.{3} and b.{4} = 0 and UPPER(a.{10}) <> 'TMF'
					union all
					select c.* from {0} c
					join {5} d on c.{6}=d.{7} and d.{8}=0) x 
					left join (Select DossierKey from {9} 
					where UserKey = ? and TMFViewKey is NULL) y 
					on x.DossierKey= y.DossierKey
					left join {11} z on x.DossierKey= z.{12} and z.{13} = {14} and z.{15} is null and z.{16} is null
					{21}
					group by x.DossierKey, x.Region, x.DossierType, x.DossierSubType, x.SequenceCount, x.ModifiedDate, x.RepositoryKey, x.DossierName, x.RelativePath, x.Product, x.IsManualClassify, x.EctdConnectionKey, x.IsContainsCorrespondence,
					x.LastOpenedDate, x.LastCachingDate, x.UpdatingBy,y.DossierKey, z.Status, x.UpdatedDate, x.ValidatedDate, x.ValidatedBy, x.Inactive
					order by x.DossierKey	
					",
                    "VWR_ArchiveDossier",
                    "VWR_ArchiveRepository",
                    "RepositoryKey", // x
                    "RepositoryKey", // y
                    "IsDeleted", // y
                    "VWR_Ectd_Connection",
                    "ECTDConnectionKey",
                    "EctdConnectionKey", // z
                    "IsDeleted", // z,
                    "VWR_FavoriteDossier",
                    "DossierType", "VWR_INDX_WORKFLOW_STATUS", "DossierKey", "Type", 0, "ReviewSequence", "SectionPath", "WorkflowStatus",
                    "ValidationKey", "VWR_Indx_ValidateSubmission", "ValidationStatus", whereConditionForRegion);

            IVwrDbCommand command = _dbAccess.GetCommandInstance(StrSqlString);
            command.AddParameter("UserKey", userKey);
            // The user key marker comes before the region markers in the text, so it is added
            // first. With regions A and B, the values bind as $1 user key, $2 A and $3 B.
            for (var i = 0; i < regionValues.Count; i++)
            {
                command.AddParameter("Region" + i, regionValues[i]);
            }

            var proSet = _dbAccess.ExecuteQuery(command);

            var arcRepositoryList = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
            var connectionLst = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
            foreach (DataRow pr in proSet.Rows)
            {
                var dossierTemp = DbToDossier(arcRepositoryList, connectionLst, pr);
                // Generate url for each dossier
                if(!string.IsNullOrEmpty(regions))
                {
                    // Encrypted URLs are built only for a region-filtered export.
                    dossierTemp.EncryptedUrl = GetDossierURL(dossierTemp);
                }
                
                lst.Add(dossierTemp);
            }
            return lst;
        }

        /// <summary>
        /// Finds dossiers by exact name in both the repository branch and the connection branch,
        /// with no TMF exclusion.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDossierListFromDBByName(string dossierName)
        {
            if (_dbAccess == null)
            {
                return new List<Entity.DossierView.Dossier>();
            }

            try
            {
                var lst = new List<Entity.DossierView.Dossier>();
                var StrSqlString =

                    string.Format(@"
					select a.* from {0} a
					join {1} b on a.{2} = b.{3} and b.{4} = 0 and a.{5} = ?
					union all
					select c.* from {0} c
					join {6} d on c.{7} = d.{8} and d.{9} = 0 and c.{10} = ?",
                        "VWR_ArchiveDossier",
                        "VWR_ArchiveRepository",
                        "RepositoryKey", // x
                        "RepositoryKey", // y
                        "IsDeleted", // y
                        "DossierName",
                        "VWR_Ectd_Connection",
                        "ECTDConnectionKey",
                        "EctdConnectionKey", // s
                        "IsDeleted", // s,
                        "DossierName"
                    );

                // The name appears once per branch, so it is passed twice; the shared parameter
                // name does not matter, because binding is by position.
                var param = new List<DbParameter>
                {
                    new DbParameter {Name = "DossierName", Value = dossierName},
                    new DbParameter {Name = "DossierName", Value = dossierName}
                };
                var proSet = _dbAccess.ExecuteQuery(StrSqlString, param);

                var arcRepositoryList = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                var connectionLst = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                foreach (DataRow pr in proSet.Rows)
                {
                    var dossierTemp = DbToDossier(arcRepositoryList, connectionLst, pr);
                    lst.Add(dossierTemp);
                }

                return lst;
            }
            catch (Exception ex)
            {
                // Any failure, including the shared list loads, returns an empty list without
                // logging.
                return new List<Entity.DossierView.Dossier>();
            }
        }
    }
}
