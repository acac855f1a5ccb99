/*
 * Keeps eCTD4 grouped submissions in step between the DMS side and the database. A primary
 * submission's Ectd4GroupSumissionRegion lists several applications, and each one flagged
 * IsNonSubmission is tracked as a NonPrimarySubmissionInfo row, which can also be linked to a
 * submission in another dossier. SaveGroupedSubmissionEctd4 starts from the primary: it inserts
 * missing rows and submissions, then pushes metadata for each new row through
 * UpdateNonprimarySubmissionMetadata and the caller's internalAction, then deletes rows the DMS no
 * longer lists. UpdateNonPrimarySubmissionInfoEctd4 starts from the non-primary dossier and links
 * rows whose SequenceKey is still negative. All database work goes through
 * ExecuteActionWithoutDbTransaction delegates on IDossierDBAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    /// <summary>
    /// Base for caching jobs. A subclass must supply CopyToEctd4SubmissionFromRegionSubmisson. The
    /// caching job ID from the constructor is handed to InsertNonPrimarySubmissionEctd4 through
    /// AddNewNonPrimarySubmissions.
    /// </summary>
    public abstract class CachingEctd4GroupedSubmission : JobBusiness
    {
        private static ILog _log = LogManager.GetLogger(typeof(GroupedSubmissionManager));

        private long _cachingJobID; 

        /// <summary>
        /// Job logger given by the caller, exposed to subclasses.
        /// </summary>
        protected IJobLogger BusinessLogger { get; } = null;
        public CachingEctd4GroupedSubmission(TrsVwrUser user, IJobLogger jobLogger, long cachingJobID)
            : base(user)
        {
            BusinessLogger = jobLogger;
            _cachingJobID = cachingJobID; 

        }

        /// <summary>
        /// Both IGroupSubmission arguments are cast to Ectd4Submission before the try block, so a
        /// different type throws to the caller. Inside the try block, any exception is logged and
        /// swallowed, so a caller cannot tell whether the save succeeded. internalAction receives
        /// each non-primary submission built from the database primary, together with its dossier,
        /// once the insert phase has finished.
        /// </summary>
        public virtual void SaveGroupedSubmissionEctd4(EctdApplication dbPrimaryEctdDossier, 
                                                        IGroupSubmission _dmsPrimarySubmission, 
                                                        IGroupSubmission _dbPrimarySubmission,Action<Submission, EctdApplication> internalAction)
        {
            var dmsPrimarySubmission = (Ectd4Submission)_dmsPrimarySubmission;
            var dbPrimarySubmission = (Ectd4Submission)_dbPrimarySubmission;
            // dbPrimaryEctdDossier must not be null, because this line reads its Name outside the
            // try block.
            _log.DebugFormat("Starting SaveGroupedSubmission for Dossier '{0}' at Sequence '{1}'.", dbPrimaryEctdDossier.Name, dmsPrimarySubmission.SequenceNumber);
            // Collects the rows whose metadata still has to be written. Rows are added only after
            // their database insert, and the list is consumed by the loop that follows the
            // branches.
            var nonPriSubInfoNeedUpdate = new List<NonPrimarySubmissionInfo>();
            try
            {
                // Built from the DMS region's applications flagged IsNonSubmission. The list is
                // empty when the region is not an Ectd4GroupSumissionRegion.
                var nonPriSubInfoDMS = ConvertToNonPrimarySubmissions(dbPrimaryEctdDossier, dmsPrimarySubmission);
                // The DMS primary lists no non-primary application here, so the code works from
                // the rows already held for this dossier and the region's application number
                // instead. That number is null when the region is not a group region.
                if (nonPriSubInfoDMS.Count == 0)
                {
                    var relatedNonPRSubInfoDB = GetRelatedNonPRSubInfo(dbPrimaryEctdDossier, (dmsPrimarySubmission.RegionInformation as Ectd4GroupSumissionRegion)?.ApplicationNumber);

                    if (relatedNonPRSubInfoDB.Any())
                    {
                        this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                        {
                            if (nonPriSubInfoDMS.Any())
                            {
                                foreach (var e in nonPriSubInfoDMS)
                                {
                                    e.SequenceKey = dbPrimarySubmission.SubmissionKey;
                                    e.DossierKey = dbPrimarySubmission.DossierKey;
                                    dbAccess.UpdateNonPrimarySubmissionInfo(e);
                                }
                            }
                            else
                            {
                                // Rows for another sequence that have no submission get a new one,
                                // inserted under the primary dossier's key. A row with the same
                                // sequence number as the DMS primary is pointed at the database
                                // primary submission itself.
                                foreach (var i in relatedNonPRSubInfoDB)
                                {
                                    if (i.SequenceNumber != dmsPrimarySubmission.SequenceNumber)
                                    {
                                        // The code treats a negative SequenceKey as "no submission
                                        // linked yet". Rows that are already linked are left
                                        // alone.
                                        if (i.SequenceKey < 0)
                                        {
                                            i.DossierKey = dbPrimaryEctdDossier.DossierKey;
                                            var e4Sub = ConvertToEctd4Submission(i, _dbPrimarySubmission);
                                            // A positive result counts as success. Only then is
                                            // e4Sub.SubmissionKey read back and written into the
                                            // row, so a failed insert leaves the row unlinked and
                                            // out of the metadata list.
                                            var insertSbOk = dbAccess.InsertSubmission(e4Sub, CurrentUser.ID) > 0;
                                            if (insertSbOk)
                                            {                                                
                                                i.SequenceKey = e4Sub.SubmissionKey;
                                                dbAccess.UpdateSubmissionLastCachedDate(e4Sub.SubmissionKey, e4Sub.LastModifiedDate);
                                                dbAccess.UpdateLastCachingDateForDossier(e4Sub.DossierKey, DateTime.Now);
                                                dbAccess.UpdateNonPrimarySubmissionInfo(i);
                                                // Queued so that the new submission gets its
                                                // metadata in the final loop.
                                                nonPriSubInfoNeedUpdate.Add(i);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        i.SequenceKey = dbPrimarySubmission.SubmissionKey;
                                        i.DossierKey = dbPrimarySubmission.DossierKey;
                                        dbAccess.UpdateNonPrimarySubmissionInfo(i);
                                    }
                                }
                            }
                        });
                    }
                }
                else
                {
                    // The DMS lists non-primary applications, so the rows already stored against
                    // the database primary's SubmissionKey are fetched for comparison.
                    var nonPrSubDB = GetNonPrimarySubmissionInfoFromDb(_dbPrimarySubmission);
                    if (nonPrSubDB.Count == 0) // Para existing without cached data or Submission existing without non-pri data 
                    {
                        foreach (var nonPSubDms in nonPriSubInfoDMS)
                        {
                            // ConvertToNonPrimarySubmissions sets ApplicationName to the
                            // application number, so this lookup runs by application number,
                            // sequence and repository. Only entries where both the returned
                            // DossierKey and SequenceKey are negative are handled; the rest are
                            // skipped.
                            var nonPSubDB = GetNPSubmissionDBByAppNumberSeqNumber(nonPSubDms.ApplicationName, nonPSubDms.SequenceNumber, dbPrimaryEctdDossier.Repository.Key);
                            List<NonPrimarySubmissionInfo> newNPrSubmissions = new List<NonPrimarySubmissionInfo>();
                            if (nonPSubDB.DossierKey < 0 && nonPSubDB.SequenceKey < 0)
                            {
                                //Find the Dossier by Application Number
                                var dbNPriDossiers = DIContainerAccess.Instance.ResolveFunc<IDossierService, List<Entity.DossierView.Dossier>>(e => e.GetDossiersByApplicationNumber(nonPSubDms.ApplicationNumber,
                                                                                                                                                dbPrimaryEctdDossier.Region,
                                                                                                                                                dbPrimaryEctdDossier.DossierType,
                                                                                                                                                string.Empty));
                                // Both the repository key and the dossier type must match. If both
                                // Repository values are null, the null-propagated keys compare
                                // equal.
                                var dbNPriDossier = dbNPriDossiers.FirstOrDefault(d => d.Repository?.Key == dbPrimaryEctdDossier.Repository?.Key && d.DossierType == dbPrimaryEctdDossier.DossierType); // it should be only one dossier match
                                // When a dossier is found, a submission is inserted into it before
                                // the info row is added. When none is found, only the info row is
                                // inserted, and its DossierKey is not set here.
                                if (dbNPriDossier != null)
                                {
                                    nonPSubDms.DossierKey = dbNPriDossier.DossierKey; // set this dossier key for new sub

                                    var submission = ConvertToEctd4Submission(nonPSubDms, _dbPrimarySubmission);

                                    //insert new submission to db 
                                    this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                                    {
                                        // The submission insert and the info row insert happen in
                                        // one delegate. The info row is added only when the
                                        // submission insert returns a positive count.
                                        var insertSbOk = dbAccess.InsertSubmission(submission, CurrentUser.ID) > 0;
                                        if (insertSbOk)
                                        {
                                            nonPSubDms.SequenceKey = submission.SubmissionKey;
                                            dbAccess.UpdateSubmissionLastCachedDate(submission.SubmissionKey, submission.LastModifiedDate);
                                            dbAccess.UpdateLastCachingDateForDossier(submission.DossierKey, DateTime.Now);

                                            // AddNewNonPrimarySubmissions returns a one-element
                                            // list holding nonPSubDms itself, so the queued object
                                            // already carries the new SequenceKey.
                                            newNPrSubmissions = AddNewNonPrimarySubmissions(dbPrimaryEctdDossier, _dbPrimarySubmission, nonPSubDms).ToList();

                                            nonPriSubInfoNeedUpdate.AddRange(newNPrSubmissions);
                                        }
                                    }); // end of execution
                                }
                                else
                                {
                                    newNPrSubmissions = AddNewNonPrimarySubmissions(dbPrimaryEctdDossier, _dbPrimarySubmission, nonPSubDms).ToList();
                                    nonPriSubInfoNeedUpdate.AddRange(newNPrSubmissions);
                                }
                            }
                        }
                    }
                    else // Submission existing with cached data
                    {

                        // Only DMS entries with no stored row of the same application number and
                        // sequence number are inserted. Existing rows are not updated, and stored
                        // rows absent from the DMS are removed later by
                        // RemoveGroupSubmissionInNormalSubmission.
                        foreach (var nonSub in nonPriSubInfoDMS)
                        {
                            // Both fields are compared with ==, so the match is exact and
                            // case-sensitive.
                            var isNonPriSubExist = nonPrSubDB.Where(w => (w.ApplicationNumber == nonSub.ApplicationNumber && w.SequenceNumber == nonSub.SequenceNumber)).FirstOrDefault();
                            if (isNonPriSubExist is null)
                            {
                                var newNPrSubmissions = AddNewNonPrimarySubmissions(dbPrimaryEctdDossier, _dbPrimarySubmission, nonSub).ToList();
                                nonPriSubInfoNeedUpdate.AddRange(newNPrSubmissions);
                            }
                        }
                    }
                }

                // Each queued row is rendered as a non-primary submission from both the database
                // primary and the DMS primary, and then handed to internalAction.
                foreach (var i in nonPriSubInfoNeedUpdate)
                {                    
                    UpdateNonprimarySubmissionMetadata(dbPrimarySubmission, dmsPrimarySubmission, i, internalAction);
                    
                }
                // Runs after the inserts, so it re-reads the stored rows, newly inserted ones
                // included. Any row that no longer matches an application in the DMS region is
                // deleted.
                RemoveGroupSubmissionInNormalSubmission(_dmsPrimarySubmission, _dbPrimarySubmission);
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while save a grouped submission.", ex);
            }
    }

        /// <summary>
        /// Works per application number: the rows related to dbDossier are fetched, their primaries
        /// are loaded by PriSequenceKey, and each unlinked row is linked to a submission of
        /// dbDossier. Returns the submissions this call built. A null applicationNumbers gives an
        /// empty list. Unlike the save method, errors here are logged and rethrown.
        /// </summary>
        public virtual List<Submission> UpdateNonPrimarySubmissionInfoEctd4(EctdApplication dbDossier, IList<Submission> dbSubmissions, IList<string> applicationNumbers, Action<Submission, EctdApplication> internalAction)
        {            
            _log.DebugFormat("Starting UpdateNonPrimarySubmissionInfo for Dossier '{0}'.", dbDossier.Name);          
            
            var submissions = new List<Submission>();
            if (applicationNumbers != null)
            {
                try
                {
                    foreach (var appNumber in applicationNumbers)
                    {
                        var nonSubInfoRel = GetRelatedNonPRSubInfo(dbDossier, appNumber);
                        
                        
                        if (nonSubInfoRel.Count > 0)
                        {
                            // When none of the rows' primaries is found, this application number
                            // is skipped entirely.
                            var priSubmissions = GetRelatedPriSubmissions(nonSubInfoRel);
                            

                            if (priSubmissions.Count > 0)
                            {
                                foreach (NonPrimarySubmissionInfo nonPriSubInfo in nonSubInfoRel)
                                {
                                    // Set only when a row gets linked in this pass. It gates the
                                    // metadata copy further down, so rows that were already linked
                                    // are not processed again.
                                    var isNotDuplicateCachingLog = false;
                                    // Matches the dossier's existing submissions by sequence
                                    // number, ignoring case.
                                    var npriSub = dbSubmissions.FirstOrDefault(e => string.Equals(e.SequenceNumber, nonPriSubInfo.SequenceNumber, StringComparison.InvariantCultureIgnoreCase));
                                    var priSub = priSubmissions.FirstOrDefault(e => e.SubmissionKey == nonPriSubInfo.PriSequenceKey);
                                    this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                                    {
                                        // Only rows that have a known primary and no linked
                                        // submission are touched. DossierKey and ApplicationName
                                        // are then overwritten with this dossier's key and Name.
                                        if (priSub != null && nonPriSubInfo.SequenceKey < 0)
                                        {
                                            nonPriSubInfo.DossierKey = dbDossier.DossierKey;
                                            nonPriSubInfo.ApplicationName = dbDossier.Name;
                                            if (npriSub == null)
                                            { 
                                                //act to insert 
                                                bool insertSbOnOk = false;
                                                // In any other stage nothing is built, so npriSub
                                                // stays null. The row then stays unlinked and is
                                                // skipped at the continue check below.
                                                if (dbDossier.Stage == DossierStage.Archived) //archived dossier just add data to ECTD_SUBMISSTION and ECTD_NONPRIMARY tables, no other act
                                                {                                                    
                                                    npriSub = ConvertToArchivedSubmission(nonPriSubInfo, priSub as IGroupSubmission);
                                                    insertSbOnOk = dbAccess.InsertSubmission(npriSub, CurrentUser.ID) > 0;
                                                }
                                                if(insertSbOnOk)
                                                {
                                                    dbAccess.UpdateSubmissionLastCachedDate(npriSub.SubmissionKey, npriSub.LastModifiedDate);
                                                }

                                                // The built submission is returned whenever it
                                                // exists, whatever count the insert reported.
                                                if (npriSub != null) submissions.Add(npriSub);
                                            }
                                            else
                                            {
                                                // An existing submission is not inserted again, but
                                                // it is still linked to the row below.
                                                _log.Debug("Submission '" + npriSub.SequenceNumber + "' of '" + dbDossier.DisplayName + "' is existing.");
                                            }

                                            // update key to new sub
                                            if (npriSub != null)
                                            {
                                                isNotDuplicateCachingLog = true;
                                                nonPriSubInfo.SequenceKey = npriSub.SubmissionKey;
                                                dbAccess.UpdateNonPrimarySubmissionInfo(nonPriSubInfo);
                                            }
                                        }
                                    });

                                    // Skips rows that are still unlinked, or that were not linked
                                    // in this pass.
                                    if (nonPriSubInfo.SequenceKey <= 0 || !isNotDuplicateCachingLog) continue;
                                    // Returns null when the primary's dossier is not an
                                    // EctdApplication or the built submission is not an
                                    // Ectd4Submission.
                                    var nonSubCopyFromPri = BuildPriSubmission(priSub, nonPriSubInfo, EctdProcessMode.RefreshCache); // convert from pri travel to this                          
                                    
                                    if(nonSubCopyFromPri != null)
                                        UpdateNonprimarySubmissionMetadata(priSub, nonSubCopyFromPri, nonPriSubInfo, internalAction); // call this function after call above function to avoid null in case of  LOT
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("There is an error while updating non-primary submissions.", ex);
                    throw ex;
                }
            }

            _log.DebugFormat("End UpdateNonPrimarySubmissionInfo for Dossier '{0}' with {1} new non-primary added to system.", dbDossier.Name, submissions.Count);
            return submissions;
        }



        #region Methodss

        /// <summary>
        /// Must return a new Ectd4Submission derived from the primary.
        /// ConvertToNonPrimarySubmission then overwrites its keys, sequence number, application
        /// name and grouping type.
        /// </summary>
        public abstract Ectd4Submission CopyToEctd4SubmissionFromRegionSubmisson(Ectd4Submission priSubmission);

        public virtual List<Ectd4Submission> GetRelatedPriSubmissions(List<NonPrimarySubmissionInfo> nonPriSubInfos)
        {
            return this.ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<Ectd4Submission>>(e => e.GetRelatedPriSubmissions<Ectd4Submission>(nonPriSubInfos));
        }

        /// <summary>
        /// Loads the primary's dossier by its DossierKey and asks IEctdDossierService to build the
        /// submission in the given mode. A failed lookup or a result of another type gives null.
        /// </summary>
        public virtual Ectd4Submission BuildPriSubmission(Ectd4Submission priSubmission, NonPrimarySubmissionInfo nonPriSubInfo, EctdProcessMode mode)
        {
            Ectd4Submission submission = null;
            EctdApplication priDossier = null;
            this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => priDossier = e.GetDossier(priSubmission.DossierKey) as EctdApplication);
            if (priDossier != null)
            {
                submission = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, Submission>(e => e.BuildSubmission(priDossier, priSubmission, mode)) as Ectd4Submission;
            }
            return submission;
        }

        /// <summary>
        /// Both primaries are converted with the info row's keys. The DMS version is stored in the
        /// non-primary dossier's Submissions under the row's sequence number, and internalAction
        /// then receives the database version and that dossier. If the row's DossierKey does not
        /// load an EctdApplication, nothing is done.
        /// </summary>
        public virtual void UpdateNonprimarySubmissionMetadata(Ectd4Submission dbPrimaySubmission, Ectd4Submission dmsPrimarySubmission, NonPrimarySubmissionInfo nonPriInfo, Action<Submission, EctdApplication> internalAction)
        {
            Ectd4Submission dmsSubmission = null;
            Ectd4Submission dbSubmission = null;
            EctdApplication dmsNonDossier = null;
            dmsSubmission = ConvertToNonPrimarySubmission(dmsPrimarySubmission, nonPriInfo);
            dbSubmission = ConvertToNonPrimarySubmission(dbPrimaySubmission, nonPriInfo);
            //get non pri dossier
            this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => dmsNonDossier = e.GetDossier(nonPriInfo.DossierKey) as EctdApplication);

            if (dmsNonDossier != null)
            {
                _log.Debug("Start UpdateNonprimarySubmissionMetadata for Dossier '" + dmsNonDossier.Name + "' with Non-Grouped Submission " + nonPriInfo.SequenceNumber + ".");

                // Replaces whatever the dossier held for this sequence number, so internalAction
                // sees the DMS state.
                dmsNonDossier.Submissions[nonPriInfo.SequenceNumber] = dmsSubmission;

                // update 
                internalAction(dbSubmission, dmsNonDossier);


                _log.Debug("End UpdateNonprimarySubmissionMetadata for Dossier '" + dmsNonDossier.Name + "' with Non-Grouped Submission " + nonPriInfo.SequenceNumber + ".");
            }//end if dmsNonDossier != null
        }

        public virtual List<NonPrimarySubmissionInfo> GetRelatedNonPRSubInfo(EctdApplication dbNPriDossier, string applicationNumber)
        {
            return this.ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<NonPrimarySubmissionInfo>>(e => e.GetRelatedNonPRSubInfo(dbNPriDossier, applicationNumber));
        }

        public virtual NonPrimarySubmissionInfo GetNPSubmissionDBByAppNumberSeqNumber(string ApplicationName, string SequenceNumber, int repoKey)
        {
            return this.ExecuteActionWithoutDbTransaction<IDossierDBAccess, NonPrimarySubmissionInfo>(e => e.GetNPSubmissionDBByAppNumberSeqNumber(ApplicationName, SequenceNumber, repoKey));
        }

        /// <summary>
        /// A null or empty list does nothing. After the rows are deleted, each row with a positive
        /// DossierKey has its dossier's sequence count and caching date refreshed. A dossier named
        /// by several rows is refreshed once per row.
        /// </summary>
        public virtual void DeleteNotExistingNonPriSubmissions(List<NonPrimarySubmissionInfo> deletedNonPrimarySubmissions)
        {
            if (deletedNonPrimarySubmissions != null && deletedNonPrimarySubmissions.Count > 0)
            {
                this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                {
                    dbAccess.DeleteNonPrimarySubmissions(deletedNonPrimarySubmissions);

                    foreach (var nonSub in deletedNonPrimarySubmissions)
                    {
                        if (nonSub.DossierKey <= 0) continue;
                        dbAccess.UpdateSequenceCount(nonSub.DossierKey);
                        dbAccess.UpdateLastCachingDateForDossier(nonSub.DossierKey, DateTime.Now);
                    }
                });
            }
        }

        /// <summary>
        /// Starts from an empty DossierItem, which is replaced by whatever the lookup returns, null
        /// included.
        /// </summary>
        public virtual DossierItem GetDossierItemByDossierName(ArchiveRepository repository, string dossierName)
        {
            var dossier = new DossierItem();
            this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
            {
                dossier = dbAccess.GetDossierItemByDossierName(repository, dossierName);
            });
            return dossier;
        }



        /// <summary>
        /// Example: stored rows (A1, 0002) and (A2, 0002) under this primary, and a DMS region
        /// listing only A1 with sequence 0002, so the A2 row is deleted. If the DMS region is not a
        /// group region, every matching row is deleted.
        /// </summary>
        public virtual void RemoveGroupSubmissionInNormalSubmission(Ectd.Entity.IGroupSubmission dmsPrimarySubmission, Ectd.Entity.IGroupSubmission dbPrimarySubmission)
        {
            #region Remove group submissions which are not existing anymore on ISMP
            //get subs in DB
           var nonSubInfoInDB = GetNonPrimarySubmissionInfoFromDb(dbPrimarySubmission);
            if (nonSubInfoInDB.Any())
            {
                var notExistedNonSubs = new List<NonPrimarySubmissionInfo>();
                foreach (var item in nonSubInfoInDB)
                {
                    // Only rows pointing at this database primary's SubmissionKey are considered.
                    if (item.PriSequenceKey == ((Ectd4Submission)dbPrimarySubmission).SubmissionKey)
                    {
                        var dmsNonSub = ((Ectd4Submission)dmsPrimarySubmission)?.RegionInformation as Ectd4GroupSumissionRegion;
                        var exist = dmsNonSub?.Applications.Where(x => x.SequenceNumber == item.SequenceNumber && x.ApplicationNumber == item.ApplicationNumber).FirstOrDefault();
                        if (exist == null) notExistedNonSubs.Add(item);
                    }
                }

                if (notExistedNonSubs.Any()) DeleteNotExistingNonPriSubmissions(notExistedNonSubs.ToList()); 
            }
            #endregion

        }

        /// <summary>
        /// The argument must be an Ectd4Submission. Rows are fetched by its SubmissionKey.
        /// </summary>
        public virtual List<NonPrimarySubmissionInfo> GetNonPrimarySubmissionInfoFromDb(IGroupSubmission _dbSubmission)
        {
            var dbPrimaySubmission = (Ectd4Submission)_dbSubmission;
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<NonPrimarySubmissionInfo>>(e => e.GetNonPrimarySubmissionInfo(dbPrimaySubmission.SubmissionKey));
        }

        /// <summary>
        /// Builds a new eCTD4 non-primary submission that takes its dates from the primary.
        /// SubmissionKey is left unset, so it comes from the later insert.
        /// </summary>
        public virtual Ectd4Submission ConvertToEctd4Submission(NonPrimarySubmissionInfo nonPrSubInfo, IGroupSubmission _dbPrimaySubmission)
        {
            var dbPrimaySubmission = (Ectd4Submission)_dbPrimaySubmission;
            var submission = new Ectd4Submission
            {
                DossierKey = nonPrSubInfo.DossierKey,
                SequenceNumber = nonPrSubInfo.SequenceNumber,
                LastCachedDate = dbPrimaySubmission.LastCachedDate,
                LastModifiedDate = dbPrimaySubmission.LastModifiedDate,
                CreationDate = dbPrimaySubmission.CreationDate,
                GroupedSubmissionType = GroupedSubmissionType.NonpriSubmisson,
                DossierType = "eCTD4"
            };
            return submission;
        }

        /// <summary>
        /// Sets the same fields as ConvertToEctd4Submission, from the same sources.
        /// </summary>
        public virtual Ectd4Submission ConvertToArchivedSubmission(NonPrimarySubmissionInfo nonPrSubInfo, IGroupSubmission _dbPrimaySubmission)
        {
            var dbPrimaySubmission = (Ectd4Submission)_dbPrimaySubmission;
            var submission = new Ectd4Submission
            {
                DossierKey = nonPrSubInfo.DossierKey,
                SequenceNumber = nonPrSubInfo.SequenceNumber,
                LastCachedDate = dbPrimaySubmission.LastCachedDate,
                LastModifiedDate = dbPrimaySubmission.LastModifiedDate,
                CreationDate = dbPrimaySubmission.CreationDate,
                GroupedSubmissionType = GroupedSubmissionType.NonpriSubmisson,
                DossierType = "eCTD4"
            };
            return submission;
        }
        /// <summary>
        /// Inserts the single row and returns it as a one-element list. A failure is logged and
        /// rethrown.
        /// </summary>
        public virtual List<NonPrimarySubmissionInfo> AddNewNonPrimarySubmissions(EctdApplication dbPrimaryEctdDossier, IGroupSubmission _dbPrimaySubmission, NonPrimarySubmissionInfo newNPrSubmissions)
        {
            var insertedNPrSubInfos = new List<NonPrimarySubmissionInfo>();
            try
            {
                InsertNonPrimarySubmissionEctd4(newNPrSubmissions, _dbPrimaySubmission, dbPrimaryEctdDossier, _cachingJobID);
                insertedNPrSubInfos.Add(newNPrSubmissions);
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while adding list of non-primary submissions.", ex);
                throw ex;
            }
           
            return insertedNPrSubInfos;
        }

        /// <summary>
        /// The row is stored against the primary submission's SubmissionKey and the primary
        /// dossier's DossierKey.
        /// </summary>
        public virtual void InsertNonPrimarySubmissionEctd4(NonPrimarySubmissionInfo nonPrimarySubs, IGroupSubmission _dbPrimaySubmission, EctdApplication primaryEctdDossier, long cachingJobID)
        {
            this.ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
            {
                dbAccess.InsertNonPrimarySubmissionInfo(nonPrimarySubs, ((Ectd4Submission)_dbPrimaySubmission).SubmissionKey, primaryEctdDossier.DossierKey);
            });
        }

        /// <summary>
        /// ApplicationName is filled with the application number, and the keys keep their defaults,
        /// so callers must set DossierKey and SequenceKey themselves.
        /// </summary>
        public virtual List<NonPrimarySubmissionInfo> ConvertToNonPrimarySubmissions(EctdApplication dbPrimaryEctdDossier, Ectd4Submission dmsSubmission)
        {
            var nonPriSubInfos = new List<NonPrimarySubmissionInfo>();
            var ectd4Submission = dmsSubmission.RegionInformation as Ectd4GroupSumissionRegion;
            if (ectd4Submission != null)
            {
                try
                {
                    // Only applications flagged IsNonSubmission become rows.
                    var nonSubApps = ectd4Submission.Applications.Select(x => x).Where(x => x.IsNonSubmission).ToList();
                    
                    foreach (Application appInfo in nonSubApps)
                    {
                        nonPriSubInfos.Add(new NonPrimarySubmissionInfo()
                        {
                            ApplicationNumber = appInfo.ApplicationNumber,
                            SequenceNumber = appInfo.SequenceNumber,
                            ApplicationType = appInfo.ApplicationType,
                            ApplicationName = appInfo.ApplicationNumber
                        });
                    }                    
                }
                catch (Exception e)
                {
                    _log.Error("There is an error while executing ConvertToNonPrimarySubmissions method.", e);
                    throw;
                }
            }
            return nonPriSubInfos;
        }

        public virtual Ectd4Submission ConvertToNonPrimarySubmission(Ectd4Submission priSubmission, NonPrimarySubmissionInfo nonPriInfo)
        {
            var nonSub = CopyToEctd4SubmissionFromRegionSubmisson(priSubmission);

            // The region of the passed primary is edited in place after the copy is made. Metadata
            // names are matched ignoring case, and each value changes only if its metadata entry
            // exists.
            var dmsRegionGroupSub = priSubmission.RegionInformation as Ectd4GroupSumissionRegion;
            if (dmsRegionGroupSub != null)
            {
                var md_AppNum = dmsRegionGroupSub.Metadatas.Where(m => string.Equals(m.Name, "application-number", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                if (md_AppNum != null)
                {
                    dmsRegionGroupSub.ApplicationNumber = nonPriInfo.ApplicationNumber;
                    md_AppNum.Value = nonPriInfo.ApplicationNumber;
                }

                // The application and submission types come from the region's entry with this
                // application number that is not flagged IsNonSubmission. If there is no such
                // entry, both types are left as they were.
                var application = dmsRegionGroupSub.Applications.Where(a => (string.Equals(a.ApplicationNumber, nonPriInfo.ApplicationNumber, StringComparison.CurrentCultureIgnoreCase) && !a.IsNonSubmission)).FirstOrDefault();
                if (application != null)
                {
                    var md_AppType = dmsRegionGroupSub.Metadatas.Where(m => string.Equals(m.Name, "application-type", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    var md_SubmType = dmsRegionGroupSub.Metadatas.Where(m => string.Equals(m.Name, "submission-type", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (md_AppType != null)
                    {
                        dmsRegionGroupSub.ApplicationType = application.ApplicationType;
                        md_AppType.Value = application.ApplicationType;
                    }

                    if (md_SubmType != null)
                    {
                        dmsRegionGroupSub.SubmissionType = application.SubmissionType;
                        md_SubmType.Value = application.SubmissionType;
                    }
                }
            }

            nonSub.DossierKey = nonPriInfo.DossierKey;
            nonSub.SequenceNumber = nonPriInfo.SequenceNumber;
            // SequenceKey is narrowed to int. An unlinked row passes its negative key through
            // unchanged.
            nonSub.SubmissionKey = (int)nonPriInfo.SequenceKey;
            nonSub.ApplicationName = nonPriInfo.ApplicationName;
            nonSub.GroupedSubmissionType = GroupedSubmissionType.NonpriSubmisson;

            return nonSub;
        }
        #endregion

    }
}
