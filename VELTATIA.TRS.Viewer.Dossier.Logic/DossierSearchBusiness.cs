/*
 * Finds dossiers for the current user in several ways: by keyword, by a saved or supplied set of
 * advanced search criteria, as a full or export listing, by document path and by application
 * number. Raw rows come from the injected search data access and from a lazily resolved dossier
 * data access. Results are then filtered through the grant service and enriched with ICH metadata.
 * For advanced searches that use metadata criteria, each eCTD dossier's per-sequence metadata is
 * first pruned to the sequences the user may view, and then re-matched against the criteria by
 * IsDossierMatchSearch. Most public methods log failures and rethrow them as
 * DossierSearchException, while the private helpers log and return an empty or partial list.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Entity;
using System.IO;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Entity.Exceptions;
using VELTATIA.TRS.Viewer.Configuration;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    /// <summary>
    /// Depends on the CurrentUser supplied to BaseBusiness through the constructor, so every query
    /// runs in that user's context.
    /// </summary>
    public class DossierSearchBusiness : BaseBusiness, IDossierSearchBusiness
    {
        /// <summary>
        /// A single static logger, shared by all instances of the class.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(DossierSearchBusiness));

        /// <summary>
        /// Injected through the constructor; the keyword search and GetSubmissionFromMetadata
        /// return empty results when it is null, but the other methods call it directly.
        /// </summary>
        private IDossierSearchDBAccess _dbAccess = null;
        /// <summary>
        /// Backing fields for the lazy properties below; each stays null until its property is
        /// first read.
        /// </summary>
        private IDossierDBAccess _dossierDBAccess = null;
        private IAdvancedSearchBusiness _searchBusiness = null;
        private IGrantedObjectBusiness _grantedBusiness = null;

        /// <summary>
        /// Only the search data access is supplied here; the other collaborators are resolved from
        /// the DI container on first use.
        /// </summary>
        public DossierSearchBusiness(IDossierSearchDBAccess dbAccess, TrsVwrUser user)
            : base(user)
        {
            _dbAccess = dbAccess;
        }
        /// <summary>
        /// Resolves the dossier data access on first read and reuses it for the rest of this
        /// instance's life.
        /// </summary>
        private IDossierDBAccess DossierDBAccess
        {
            get
            {
                if (_dossierDBAccess == null)
                {
                    _dossierDBAccess = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<Object>() { false });
                }
                return _dossierDBAccess;
            }
        }

        /// <summary>
        /// Resolves the advanced-search data access first, because the business object is
        /// constructed with it as its constructor argument.
        /// </summary>
        private IAdvancedSearchBusiness SearchBusiness
        {
            get
            {
                if (_searchBusiness == null)
                {
                    var searchDAO = DIContainerAccess.Instance.Resolve<IAdvancedSearchDBAccess>(new List<Object>() { false });
                    _searchBusiness = DIContainerAccess.Instance.Resolve<IAdvancedSearchBusiness>(new List<object>() { searchDAO });
                   
                }
                return _searchBusiness;
            }
        }

        /// <summary>
        /// Built the same way as SearchBusiness, with the ACL data access as its argument; several
        /// methods below resolve their own local grant service instead of using this cached one.
        /// </summary>
        private IGrantedObjectBusiness GrantedBusiness
        {
            get
            {
                if (_grantedBusiness == null)
                {
                    var granDAO = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<Object>() { false });
                    _grantedBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { granDAO });
                   
                }
                return _grantedBusiness;
            }
        }

        /// <summary>
        /// Search dossier by keyword
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public List<Entity.DossierView.Dossier> SearchDossiers(string keyword, List<string> IchColumnDisplay = null)
        {
            // The private overload already turns failures inside its query into an empty list, so
            // this catch mainly handles failures outside that, such as reading CurrentUser.
            try
            {
                return SearchDossiers(keyword, CurrentUser.ID, IchColumnDisplay);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get dossier list by search key", ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossiers", "Failed to get data");
            }
        }

        /// <summary>
        /// A positive searchKey runs the saved advanced search; a key of zero or less returns every
        /// accessible dossier with its ICH metadata. A key whose saved search is not found yields
        /// an empty list.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDossiersBySearchKey(bool checkRight, long searchKey)
        {
            try
            {
                List<Entity.DossierView.Dossier> dossierList = new List<Entity.DossierView.Dossier>();
                var aclDAO = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<Object>() { false });
                var logic = DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object>() { aclDAO });

                if (searchKey > 0)
                {
                    // A null result here leaves dossierList empty, and the method returns it.
                    var advancedSearch = SearchBusiness.GetAdvancedSearch(searchKey);
                    if (advancedSearch != null)
                    {
                        List<AdvancedSearchCriteria> searchCriteriaList = advancedSearch.SearchCriteriaList;
                        // The configured criteria list tells the data layer how search criteria
                        // map to columns; the saved criteria supply the values.
                        List<DossierSearchCriteria> criteriaList = DossierCriteriaConfiguration.Instance.DossierSearchCriteriaList;

                        dossierList = _dbAccess.GetDossiersBySearchCriteria(criteriaList, searchCriteriaList, CurrentUser.ID);
                        // Applies dossier-level rights and attaches IchMetadata and
                        // MetaDataInfoBySequences, which the metadata filtering below reads.
                        dossierList = GetDossiersWithMetaDataAdvSearch(dossierList, checkRight, CurrentUser.ID);

                        // True only when there are results, there are criteria, and at least one
                        // criterion is a metadata attribute filter. This also guarantees that
                        // searchCriteriaList.First() inside IsDossierMatchSearch has an element.
                        bool isExistMetaDataSearch = (dossierList != null && dossierList.Count > 0)
                                                && (searchCriteriaList != null && searchCriteriaList?.Count > 0)
                                                && (searchCriteriaList.FirstOrDefault(s => s.Filter == FilterType.Attribute && s.ObjectType == SearchCriteriaType.MetaData) != null);
                        if (isExistMetaDataSearch)
                        {
                            IAclEntryDBAccess aclDao = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<Object>() { false });
                            IGrantedObjectBusiness grantBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclDao });

                            // When checkRight is false, null grants are passed on to the
                            // per-submission lookup.
                            var userGrants = checkRight ? grantBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true) : null; ;
                            var commonCriteria = searchCriteriaList.Where(s => s.ObjectType == SearchCriteriaType.Common).ToList();
                            List<Entity.DossierView.Dossier> dossierNeedRemove = new List<Entity.DossierView.Dossier>();

                            foreach (var dossier in dossierList)
                            {
                                if (!searchCriteriaList.Any(s => s.ObjectType == SearchCriteriaType.MetaData)) continue;
                                List<MetaDataInfoBySequence> removeSeqTemp = new List<MetaDataInfoBySequence>();
                               
                                // Only eCTD applications that carry sequence metadata are pruned
                                // and re-matched; every other dossier stays in the result
                                // regardless of the metadata criteria.
                                if (dossier is EctdApplication && dossier.MetaDataInfoBySequences != null && dossier.MetaDataInfoBySequences.Count > 0)
                                {
                                    foreach (var metaData in dossier.MetaDataInfoBySequences)
                                    {
                                        // A sequence is kept only if the privileges found for its
                                        // SequenceKey give a value above zero.
                                        var accesses = grantBusiness.FindUserGrantedAccessForSubmission(userGrants, dossier, metaData.SequenceKey, CurrentUser.ID, true);
                                        var hasAccess = grantBusiness.LoadViewerAccessPrivileges(accesses) > 0;
                                        if (!hasAccess)
                                        {
                                            // Sequences are collected here and removed after the
                                            // loop, because removing items from a list while
                                            // enumerating it would throw.
                                            removeSeqTemp.Add(metaData);
                                        }
                                    }

                                    // Mutates the dossier object itself, so the caller receives it
                                    // with only the viewable sequences left.
                                    dossier.MetaDataInfoBySequences.RemoveAll(del => removeSeqTemp.Any(r => r.Equals(del)));

                                    // If no viewable sequence is left, the dossier is dropped.
                                    // Otherwise it is re-matched against only the remaining
                                    // sequences: with three sequences of which one is viewable,
                                    // only that one's values can satisfy the criteria.
                                    if ((dossier.MetaDataInfoBySequences.Count == 0) && !dossierNeedRemove.Any(d => d.DossierKey == dossier.DossierKey))
                                        dossierNeedRemove.Add(dossier);
                                    else
                                    {
                                        var hasResult = IsDossierMatchSearch(dossier, searchCriteriaList);
                                        if (!hasResult)
                                        {
                                            dossierNeedRemove.Add(dossier);
                                        }
                                    }
                                }
                            }

                            // Removal goes by DossierKey, so every list entry that shares a marked
                            // key is removed.
                            dossierList.RemoveAll(dosiserRemove => dossierNeedRemove.Any(remove => dosiserRemove.DossierKey == remove.DossierKey));
                        }
                    }
                }
                else
                {
                    dossierList = GetAllDossiers(checkRight);
                    dossierList = GetDossiersWithPrivilege(dossierList, checkRight, CurrentUser.ID);
                }

                return dossierList;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get dossier list by search key", ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossiers", "Failed to get data");
            }
        }

        /// <summary>
        /// Returns whether a dossier's remaining sequence metadata satisfies the criteria. The
        /// operator of the first criterion chooses between OR matching, which can fall back to the
        /// Common criteria, and AND matching, which uses metadata criteria only. A dossier with no
        /// metadata values never matches.
        /// </summary>
        private bool IsDossierMatchSearch(Entity.DossierView.Dossier dossier, List<AdvancedSearchCriteria> searchCriteriaList)
        {
            bool hasResult = true;

            // Add meta data criteria
            var listMetaData = dossier.MetaDataInfoBySequences.Where(sequence => sequence?.MetaValues?.Any() ?? false).SelectMany(sequence => sequence.MetaValues).ToList();
            // ToList never returns null, so in practice only the empty case leads here.
            if (listMetaData == null || !listMetaData.Any()) return false;

            // First() throws on an empty list; callers reach this only with a non-empty list. The
            // ?. only guards against a null first element.
            var opAnd = searchCriteriaList.First()?.Operator == SearchOperator.And;
            if (!opAnd)
            {
                // Keys are compared as text and values case-insensitively by substring. For
                // example, a criterion with name "12" and value "abc" matches a metadata value
                // with key 12 and value "xABCy".
                var result = listMetaData?.FirstOrDefault(x => searchCriteriaList.Any(y => y.ObjectType == SearchCriteriaType.MetaData
                                                               && y.Filter == FilterType.Attribute && x.MetaKey.ToString() == y.AttributeName.ToString()
                                                               && x.MetaValue.ToUpper().Contains(y.AttributeValue.ToUpper())));
                hasResult = result != null;
                if (!hasResult)
                {
                    // No metadata value matched, so the dossier can still pass if any Common
                    // criterion matches one of its own fields.
                    var commonCriteria = searchCriteriaList.Where(s => s.ObjectType == SearchCriteriaType.Common).ToList();
                    foreach (var searchCriteria in commonCriteria)
                    {
                        var searchCrite = DossierCriteriaConfiguration.Instance.DossierSearchCriteriaList;
                        // Resolves a criterion's configured column by its display name, ignoring
                        // case; criteria with no configured entry are skipped.
                        var item = searchCrite.FirstOrDefault(s => s.Criteria.DisplayName.Equals(searchCriteria.CriteriaName, StringComparison.InvariantCultureIgnoreCase));
                        if (item != null)
                        {
                            var columnName = item.Criteria.ColumnName;
                            var attValue = searchCriteria.AttributeValue.ToUpper();
                            // Column names must match exactly, and a column not listed here never
                            // matches. Only Repository and Connection are null-checked before they
                            // are read.
                            if ((columnName == "Region" && dossier.Region.ToUpper().Contains(attValue)) ||
                                (columnName == "DossierName" && dossier.DisplayName.ToUpper().Contains(attValue)) ||
                                (columnName == "DossierType" && dossier.DossierType.ToUpper().Contains(attValue)) ||
                                (columnName == "DossierSubType" && dossier.Subtype.ToUpper().Contains(attValue)) ||
                                (columnName == "ArchiveName" && dossier.Repository != null && dossier.Repository.ArchiveName.ToUpper().Contains(attValue)) ||
                                (columnName == "ConnectionName" && dossier.Connection != null && dossier.Connection.Name.ToUpper().Contains(attValue)))
                            {
                                hasResult = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // In AND mode, only metadata attribute criteria whose own operator is And take
                // part; Common criteria are ignored.
                var lstMetaDataSearch = searchCriteriaList.Where(y => y.ObjectType == SearchCriteriaType.MetaData
                                                                      && y.Filter == FilterType.Attribute && y.Operator == SearchOperator.And);
                // Where never returns null; with no such criteria, the initial true is returned.
                if (lstMetaDataSearch == null || !lstMetaDataSearch.Any()) return hasResult;
                foreach (var searchCriteria in lstMetaDataSearch)
                {
                    // Each criterion needs at least one matching value anywhere across the
                    // sequences, so different sequences may satisfy different criteria.
                    var result = listMetaData.FirstOrDefault(
                        x => x.MetaKey.ToString() == searchCriteria.AttributeName.ToString()
                             && x.MetaValue.ToUpper().Contains(searchCriteria.AttributeValue.ToUpper()));
                    if (result == null)
                    {
                        hasResult = false;
                        break;
                    }
                }
            }

            return hasResult;
        }

        /// <summary>
        /// dossierKeys is passed to the data layer as a single string, in the comma-joined form
        /// built in the keyword search.
        /// </summary>
        public List<IchMetaDataInfoModel> GetDossierListIchMetadata(List<string> IchColumnDisplay = null, string dossierKeys = null)
        {
            List<IchMetaDataInfoModel> dossierList = new List<IchMetaDataInfoModel>();
            dossierList = DossierDBAccess.GetAllDossierListFromDBWithProductName(IchColumnDisplay, dossierKeys);
            return dossierList;
        }

        /// <summary>
        /// Get all dossiers
        /// </summary>
        /// <returns></returns>
        public List<Entity.DossierView.Dossier> GetAllDossiers(bool checkRight, List<string> IchColumnDisplay = null)
        {
            try
            {
                List<Entity.DossierView.Dossier> dossierObjectList = new List<Entity.DossierView.Dossier>();
                List<ObjectAccess> grantedList = null;

                //4. search access control
                if (checkRight)
                {

                    // Grants are loaded once and reused for every dossier. When checkRight is
                    // false they stay null, and HasAccessRight is never called because of
                    // short-circuiting.
                    grantedList = GrantedBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true);
                }
                List<Entity.DossierView.Dossier> dossierList = DossierDBAccess.GetAllDossierListFromDB(CurrentUser.ID);
                
                foreach (Entity.DossierView.Dossier dossier in dossierList)
                {
                    //5. Check access right
                    if (checkRight == false || GrantedBusiness.HasAccessRight(grantedList, CurrentUser.ID, dossier, ObjectType.Dossier, true))
                    {
                        dossierObjectList.Add(dossier);
                    }
                }

                return dossierObjectList;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get all dossiers", ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossiers", "Failed to get data");
            }
        }

        /// <summary>
        /// Same filtering as GetAllDossiers, but rows come from the export query, narrowed by the
        /// regions string.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetAllDossierByExport(bool checkRight, string regions = "")
        {
            // Declared outside the try, but each path either returns it from inside the try or
            // throws.
            List<Entity.DossierView.Dossier> dossierObjectList = new List<Entity.DossierView.Dossier>();
            try
            {
                List<ObjectAccess> grantedList = null;

                //4. search access control
                if (checkRight)
                {

                    grantedList = GrantedBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true);
                }
                List<Entity.DossierView.Dossier> dossierList = DossierDBAccess.GetAllDossierListForExport(CurrentUser.ID, regions);

                foreach (Entity.DossierView.Dossier dossier in dossierList)
                {
                    //5. Check access right
                    if (checkRight == false || GrantedBusiness.HasAccessRight(grantedList, CurrentUser.ID, dossier, ObjectType.Dossier, true))
                    {
                        dossierObjectList.Add(dossier);
                    }
                }
                return dossierObjectList;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get dossiers to export", ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossiers", "Failed to get data");
            }
        }

        /// <summary>
        /// Get a dossier by document path
        /// </summary>
        /// <param name="documentPath"></param>
        /// <returns></returns>
        public Entity.DossierView.Dossier GetDossier(string documentPath, bool checkPrivilege)
        {
            // Returns null when no dossier matches the path, when the user lacks access, or when
            // privileges are checked and there is no current user.
            try
            {
                Entity.DossierView.Dossier viewDossier = null;
                Entity.DossierView.Dossier dossier = _dbAccess.GetDossier(documentPath);

                if (dossier != null)
                {
                    //Don't allow user to open file if it doesn't belong to dossiers which are accessible
                    if (checkPrivilege)
                    {
                        // With no current user the result stays null, so a missing user is denied
                        // access rather than left unchecked.
                        if (this.CurrentUser != null)
                        {
                            List<ObjectAccess> grantedList = GrantedBusiness.GetUserGrantedAccess(this.CurrentUser.ID, (long)ObjectType.All, true);
                            if (this.GrantedBusiness.HasAccessRight(grantedList, this.CurrentUser.ID, dossier, ObjectType.Dossier, true))
                            {
                                viewDossier = dossier;
                            }
                        }
                    }
                    else
                    {
                        viewDossier = dossier;
                    }
                }

                return viewDossier;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a dossier by document path: " + documentPath, ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossierByDocumentPath", "Failed to get dossier by document path: " + documentPath);
            }
        }

        /// <summary>
        /// Same as GetDossier, except the viewer's cache URL is first mapped back to the source
        /// file path.
        /// </summary>
        public Entity.DossierView.Dossier GetDossierByPath(string documentPath, bool checkPrivilege)
        {
            try
            {
                Entity.DossierView.Dossier viewDossier = null;
                // If the mapping fails it returns an empty string, and the lookup then runs with
                // that value.
                string sourcePath = GetSourceFilePath(documentPath);
                Entity.DossierView.Dossier dossier = _dbAccess.GetDossier(sourcePath);

                if (dossier != null)
                {
                    //Don't allow user to open file if it doesn't belong to dossiers which are accessible
                    if (checkPrivilege)
                    {
                        if (this.CurrentUser != null)
                        {
                            List<ObjectAccess> grantedList = GrantedBusiness.GetUserGrantedAccess(this.CurrentUser.ID, (long)ObjectType.All, true);
                            if (this.GrantedBusiness.HasAccessRight(grantedList, this.CurrentUser.ID, dossier, ObjectType.Dossier, true))
                            {
                                viewDossier = dossier;
                            }
                        }
                    }
                    else
                    {
                        viewDossier = dossier;
                    }
                }

                return viewDossier;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get a dossier by document path: " + documentPath, ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossierByDocumentPath", "Failed to get dossier by document path: " + documentPath);
            }
        }

        /// <summary>
        /// Maps a cache URL to the source path. It cuts everything up to and including the cache
        /// root and one separator, drops any query string, strips a trailing version tag from the
        /// file name, and converts the result with PathUtil.GetUncPath.
        /// </summary>
        private string GetSourceFilePath(string docUrl)
        {
            try
            {
                var cacheUrl = CacheConfiguration.Instance.GetCacheUrlTrimStart();
                //9192/Content/Cache/DossierCache/CTD/Files/0002/m4/42-clin/tables/immunologic-consequences-case-report-form_[ver-0.01].pdf
                //to Files/0002/m4/42-clin/tables/immunologic-consequences-case-report-form_[ver-0.01].pdf
                var startIndex = docUrl.ToLower().IndexOf(cacheUrl.ToLower());
                // A URL outside the cache is returned as is, without the UNC conversion.
                if (startIndex < 0) return docUrl;
                // Skips the cache root and the separator that follows it. For example, in
                // "x/Cache/Files/a.pdf" with root "Cache" found at index 2, the start becomes
                // 2+5+1=8, which gives "Files/a.pdf".
                startIndex = startIndex + cacheUrl.Length + 1;
                string sourcePath = docUrl.Substring(startIndex);
                sourcePath = sourcePath.Contains('?') ? sourcePath.Split('?')[0] : sourcePath;
                var cachedFileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourcePath);
                // Matches a bracketed "ver-" tag at the end of the name, such as "[ver-0.01]". It
                // needs at least one dot part, so "[ver-1]" does not match, and the integer part
                // cannot have leading zeros.
                string patternRemoveVersion = @"(\[ver-((0|[1-9][0-9]*)(\.\d+)+)\])$";

                Match removeVersionMatch = Regex.Match(cachedFileNameWithoutExtension, patternRemoveVersion);
                var version = string.Empty;
                // A failed match also reports Index 0, so this test rejects both a missing tag and
                // a name that is nothing but the tag.
                if (removeVersionMatch.Index > 0)
                {
                    version = removeVersionMatch.Value;
                    // Replace removes every occurrence of the tag text anywhere in the relative
                    // path, not just in the file name.
                    sourcePath = sourcePath.Replace(version, "");
                }

                return PathUtil.GetUncPath(sourcePath);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetSourceFilePath", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get Submissions From Metadata
        /// </summary>
        /// <returns></returns>
        public List<string> GetSubmissionFromMetadata(string keyword, long dossierKey)
        {
            try
            {
                //search prime submission too.
                List<string> matchedSubmit = new List<string>();
                // There are three outcomes: an empty list when there is no data access, the
                // matches on success, and null after a failure.
                if (_dbAccess != null)
                {
                    // Each '*' the caller typed reaches the data layer as '%'. A null keyword
                    // throws here and ends in the null return.
                    matchedSubmit = _dbAccess.GetSubmissionFromMetadata(keyword.Replace('*', '%'), dossierKey);
                }
                return matchedSubmit;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetSourceFilePath", ex);
                return null;
            }
        }
        /// <summary>
        /// Get accessible eCTD dossiers for reporting
        /// </summary>
        /// <returns></returns>
        public List<Entity.DossierView.Dossier> GetReportDossierByStatus()
        {
            try
            {
                List<Entity.DossierView.Dossier> dossierObjectList = new List<Entity.DossierView.Dossier>();
                // Unlike the other listings, this one always checks rights; there is no flag to
                // skip them.
                List<Entity.DossierView.Dossier> dossierList = DossierDBAccess.GetAllDossierListFromDB(CurrentUser.ID);
                List<ObjectAccess> grantedList = GrantedBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true);
                // The exact, case-sensitive type "Non-eCTD" is excluded before the access checks.
                dossierList = dossierList.Where(x => x.DossierType != "Non-eCTD").ToList();
                foreach (Entity.DossierView.Dossier dossier in dossierList)
                {
                    //5. Check access right
                    if (GrantedBusiness.HasAccessRight(grantedList, CurrentUser.ID, dossier, ObjectType.Dossier, true))
                    {
                        dossierObjectList.Add(dossier);
                    }
                }

                return dossierObjectList;
            }
            catch (Exception ex)
            {
                _log.Error($"GetReportDossierByStatus at " + ex.Message);
                // The failure is rethrown as a plain Exception that carries only the message.
                throw new Exception(ex.Message);
            }

        }

        public int GetNumberRecordsForExport(bool checkRight, string regions = "")
        {
            try
            {
                // The count comes straight from the data layer for the user and regions.
                int totalRecords = DossierDBAccess.GetNumberRecordsForExport(CurrentUser.ID, regions);

                return totalRecords;

            }
            catch (Exception ex)
            {
                _log.Error("Get number records to export", ex);

                throw new DossierSearchException("Failed to get data", "");
            }

        }


        #region Private Methods

        /// <summary>
        /// Search dossier by keywords
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="userKey"></param>
        /// <returns></returns>
        private List<Entity.DossierView.Dossier> SearchDossiers(string keyword, long userKey, List<string> IchColumnDisplay = null)
        {
            // Returns an empty list when there is no data access and when anything inside the try
            // fails, so the public wrapper rarely sees an exception from here.
            List<Entity.DossierView.Dossier> dossierObjectList = new List<Entity.DossierView.Dossier>();
            if (_dbAccess != null)
            {
                try
                {
                    // The wildcard character is read from configuration, defaulting to "*", and is
                    // passed to the query with the keyword.
                    string wildcard = ViewerAppSettings.GetConfigValue("Wildcard", "*");
                    List<Entity.DossierView.Dossier> dossierList = _dbAccess.SearchDossiers(keyword, wildcard, CurrentUser.ID);

                    if (dossierList.Count > 0)
                    {
                        IAclEntryDBAccess aclDao = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<Object>() { false });
                        IGrantedObjectBusiness grantBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclDao });

                        List<IchMetaDataInfoModel> dossierListModel = new List<IchMetaDataInfoModel>();
                        // One metadata query covers all found dossiers, keyed by a comma-joined
                        // string: keys 5 and 9 become "5,9".
                        dossierListModel = DossierDBAccess.GetAllDossierListFromDBWithProductName(IchColumnDisplay, string.Join<long>(",", dossierList.Select(d => d.DossierKey)));
                        foreach (Entity.DossierView.Dossier dossier in dossierList)
                        {
                            //4. Check access right
                            if (grantBusiness.HasAccessRight(userKey, dossier.Type, dossier.DossierKey))
                            {
                                // Dossiers without a metadata row are still returned, with
                                // IsLoadedIchData left unchanged.
                                var dossierModel = dossierListModel.Where(x => x.DossierKey == dossier.DossierKey).FirstOrDefault();
                                if (dossierModel != null)
                                {
                                    dossier.IchMetadata = dossierModel.IchMetadata;
                                    dossier.IsLoadedIchData = true;
                                }
                                dossierObjectList.Add(dossier);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to search dossier", ex);

                    dossierObjectList = new List<Entity.DossierView.Dossier>();
                }
            }
            return dossierObjectList;
        }

        /// <summary>
        /// Keeps the dossiers the user may access (or all of them when checkRight is false) and
        /// attaches both IchMetadata and MetaDataInfoBySequences from one metadata query. An
        /// exception is logged and the list built so far is returned; a null input ends in an empty
        /// list.
        /// </summary>
        private List<Entity.DossierView.Dossier> GetDossiersWithMetaDataAdvSearch(List<Entity.DossierView.Dossier> dossierList, bool checkRight, long userKey)
        {
            List<Entity.DossierView.Dossier> dossierObjectList = new List<Entity.DossierView.Dossier>();

            try
            {
                if (dossierList.Count > 0)
                {
                    IAclEntryDBAccess aclDao = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<Object>() { false });
                    IGrantedObjectBusiness grantBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclDao });

                    List<ObjectAccess> grantedList = null;
                    if (checkRight)
                    {
                        grantedList = grantBusiness.GetUserGrantedAccess(userKey, (long)ObjectType.All, true);
                    }
                    List<IchMetaDataInfoModel> dossierListModel = new List<IchMetaDataInfoModel>();
                    if (dossierList != null && dossierList.Count > 0)
                    {
                        var listDossierKey = string.Join(",", dossierList.Select(x => x.DossierKey));
                        // Metadata is fetched only for the keys in hand, joined as a
                        // comma-separated string.
                        dossierListModel = DossierDBAccess.GetDossiersDBMetaData(listDossierKey);
                    }

                    foreach (Entity.DossierView.Dossier item in dossierList)
                    {
                        ////5. Check access right
                        ObjectType objectType = ObjectType.Dossier;
                        if (checkRight == false || grantBusiness.HasAccessRight(grantedList, userKey, item, objectType, true))
                        {
                            var result = dossierListModel.Where(x => x.DossierKey == item.DossierKey).FirstOrDefault();
                            if (result != null)
                            {
                                item.IchMetadata = result.IchMetadata;
                                // MetaDataInfoBySequences is replaced with the list from the
                                // metadata query; the callers then prune that list by sequence
                                // access.
                                item.MetaDataInfoBySequences = result.MetaDataInfoBySequences;
                            }

                            dossierObjectList.Add(item);
                        }
                    }
                }
                

            }
            catch (Exception ex)
            {
                _log.Error("Failed to get all dossiers with privilege", ex);
            }

            return dossierObjectList;
        }

        /// <summary>
        /// Filter dossiers by user privilege and attach their ICH metadata
        /// </summary>
        /// <param name="dossierList"></param>
        /// <param name="checkRight"></param>
        /// <param name="userKey"></param>
        /// <returns></returns>
        private List<Entity.DossierView.Dossier> GetDossiersWithPrivilege(List<Entity.DossierView.Dossier> dossierList, bool checkRight, long userKey)
        {
            // Like GetDossiersWithMetaDataAdvSearch, but only IchMetadata is attached, and
            // failures are logged and return the partial list.
            List<Entity.DossierView.Dossier> dossierObjectList = new List<Entity.DossierView.Dossier>();

            try
            {
                if (dossierList.Count > 0)
                {
                    IAclEntryDBAccess aclDao = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<Object>() { false });
                    IGrantedObjectBusiness grantBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclDao });

                    List<ObjectAccess> grantedList = null;
                    if (checkRight)
                    {
                        grantedList = grantBusiness.GetUserGrantedAccess(userKey, (long)ObjectType.All, true);
                    }
                    List<IchMetaDataInfoModel> dossierListModel = new List<IchMetaDataInfoModel>();
                    if (dossierList != null && dossierList.Count > 0)
                    {
                        // Loads the metadata rows for all dossiers, with no column or key filter,
                        // and matches them to the given dossiers by key in memory.
                        dossierListModel = DossierDBAccess.GetAllDossierListFromDBWithProductName(null, null);
                    }

                    foreach (Entity.DossierView.Dossier item in dossierList)
                    {
                        ObjectType objectType = ObjectType.Dossier;
                        if (checkRight == false || grantBusiness.HasAccessRight(grantedList, userKey, item, objectType, true))
                        {
                            // A linear search per dossier; a dossier with no row keeps its current
                            // IchMetadata.
                            var result = dossierListModel.Where(x => x.DossierKey == item.DossierKey).FirstOrDefault();
                            if (result != null)
                            {
                                item.IchMetadata = result.IchMetadata;
                            }

                            dossierObjectList.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get all dossiers with privilege", ex);
            }

            return dossierObjectList;
        }

        /// <summary>
        /// Check if a dossier is Favorited
        /// </summary>
        /// <param name="dossierKey"></param>
        /// <returns></returns>
        public bool IsFavoriteDossier(long dossierKey, long userKey)
        {
            // Any failure is logged and reported as not favorite.
            try
            {
                return DossierDBAccess.IsFavoriteDossier(dossierKey, userKey);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to check dossier is favorite", ex);
            }
            return false;
        }

        /// <summary>
        /// Search dossier by application number
        /// </summary>
        /// <param name="applicationNumber"></param>
        /// <returns>Dossier</returns>
        public IEnumerable<Entity.DossierView.Dossier> GetDossierByAppNumber(string applicationNumber)
        {
            try
            {
                IEnumerable<RegionalCriteria> regionalCriterias = NavigateDossierByRegionalConfiguration.Instance.RegionalCriterias;
                
                List<Entity.DossierView.Dossier> dossierList = new List<Entity.DossierView.Dossier>();
                // When no regional criteria are configured, the query is skipped and an empty list
                // flows on to the privilege filter.
                if(regionalCriterias.Any())
                {
                    dossierList.AddRange(_dbAccess.GetDossierByRegionalNavigate(regionalCriterias, applicationNumber, CurrentUser.ID));
                }                
                // Rights are always checked here, whatever the caller's context.
                dossierList = GetDossiersWithPrivilege(dossierList, true, CurrentUser.ID);
                return dossierList;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get dossier list by search key", ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossiers", "Failed to get data");
            }
        }

        /// <summary>
        /// Counts the entries in sequenceNumbers that name an accessible submission, so a repeated
        /// number counts again: ["0001","0001","0002"] with only 0001 accessible gives 2. A null
        /// argument is caught and gives 0.
        /// </summary>
        public int CountAccessSubmission(EctdApplication dosserWithSubmission, List<string> sequenceNumbers)
        {
            try
            {
                int totalAccess = 0;
                foreach (var seq in sequenceNumbers)
                {
                    if (dosserWithSubmission.Submissions.ContainsKey(seq) && dosserWithSubmission.Submissions[seq].CanAccess)
                    {
                        totalAccess++;
                    }
                }
                return totalAccess;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get access dossier list", ex);
                return 0;
            }
        }

        /// <summary>
        /// Gets all dossier versions which match the criteria.
        /// </summary>
        /// <param name="searchCriteriaList"></param>
        /// <param name="checkRight">Check user privilege</param>
        /// <returns></returns>
        public List<Entity.DossierView.Dossier> GetDossiersByAdvancedSearchCriteria(List<AdvancedSearchCriteria> searchCriteriaList, bool checkRight)
        {
            // The same pipeline as the positive-key branch of GetDossiersBySearchKey, but with
            // criteria supplied by the caller instead of loaded from a saved search.
            try
            {
                List<Entity.DossierView.Dossier> dossierList = new List<Entity.DossierView.Dossier>();
                List<DossierSearchCriteria> criteriaList = DossierCriteriaConfiguration.Instance.DossierSearchCriteriaList;

                dossierList = _dbAccess.GetDossiersBySearchCriteria(criteriaList, searchCriteriaList, CurrentUser.ID);
                dossierList = GetDossiersWithMetaDataAdvSearch(dossierList, checkRight, CurrentUser.ID);

                // Guards the later First() call in IsDossierMatchSearch and limits the sequence
                // pruning to searches that carry metadata attribute criteria.
                bool isExistMetaDataSearch = (dossierList != null && dossierList.Count > 0)
                                             && (searchCriteriaList != null && searchCriteriaList?.Count > 0)
                                             && (searchCriteriaList.FirstOrDefault(s => s.Filter == FilterType.Attribute && s.ObjectType == SearchCriteriaType.MetaData) != null);
                if (isExistMetaDataSearch)
                {
                    IAclEntryDBAccess aclDao = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<Object>() { false });
                    IGrantedObjectBusiness grantBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclDao });

                    var userGrants = checkRight ? grantBusiness.GetUserGrantedAccess(CurrentUser.ID, (long)ObjectType.All, true) : null; ;
                    var commonCriteria = searchCriteriaList.Where(s => s.ObjectType == SearchCriteriaType.Common).ToList();
                    List<Entity.DossierView.Dossier> dossierNeedRemove = new List<Entity.DossierView.Dossier>();
                    
                    foreach (var dossier in dossierList)
                    {
                        if (!searchCriteriaList.Any(s => s.ObjectType == SearchCriteriaType.MetaData)) continue;
                        List<MetaDataInfoBySequence> removeSeqTemp = new List<MetaDataInfoBySequence>();
                        // Dossiers that are not eCTD applications, or that have no sequence
                        // metadata, pass through untouched.
                        if (dossier is EctdApplication && dossier.MetaDataInfoBySequences != null && dossier.MetaDataInfoBySequences.Count > 0)
                        {
                            foreach (var metaData in dossier.MetaDataInfoBySequences)
                            {
                                var accesses = grantBusiness.FindUserGrantedAccessForSubmission(userGrants, dossier, metaData.SequenceKey, CurrentUser.ID, true);
                                var hasAccess = grantBusiness.LoadViewerAccessPrivileges(accesses) > 0;
                                if (!hasAccess)
                                {
                                    removeSeqTemp.Add(metaData);
                                }
                            }

                            // The removal is done after the loop for the same reason as in
                            // GetDossiersBySearchKey: the sequence list cannot change while it is
                            // being enumerated.
                            dossier.MetaDataInfoBySequences.RemoveAll(del => removeSeqTemp.Any(r => r.Equals(del)));

                            // An eCTD dossier left with no viewable sequence is dropped; otherwise
                            // it must still match the criteria on the sequences that remain.
                            if ((dossier.MetaDataInfoBySequences.Count == 0) && !dossierNeedRemove.Any(d => d.DossierKey == dossier.DossierKey))
                                dossierNeedRemove.Add(dossier);
                            else
                            {
                                var hasResult = IsDossierMatchSearch(dossier, searchCriteriaList);
                                if (!hasResult)
                                {
                                    dossierNeedRemove.Add(dossier);
                                }
                            }
                        }
                    }

                    // Every entry whose key was marked is removed, including duplicates that share
                    // the same key.
                    dossierList.RemoveAll(dosiserRemove => dossierNeedRemove.Any(remove => dosiserRemove.DossierKey == remove.DossierKey));
                }

                return dossierList;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get dossier list by criteria", ex);

                throw new DossierSearchException("DossierSearch.FailureGettingDossiers", "Failed to get data");
            }
        }

        #endregion
    }
}
