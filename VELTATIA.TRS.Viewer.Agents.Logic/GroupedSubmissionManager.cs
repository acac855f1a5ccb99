/*
 * Keeps the stored links of US region 3.3 grouped submissions in step, where a primary submission
 * also lists other applications and each gets a child submission in its own dossier.
 * SaveGroupedSubmission compares the links stored for a primary submission with those derived from
 * the DMS copy's region 3.3 application entries. It deletes links that are gone, inserts new ones
 * and refreshes cached dates on the rest, then rewrites the primary's metadata for each child and
 * hands it to the caller's caching action. UpdateNonPrimarySubmissionInfo works from a child
 * dossier instead, creating child submissions for stored links that have none yet. Every database
 * step runs through ExecuteActionWithoutDbTransaction with an IDossierDBAccess, and link lists are
 * matched on application number plus sequence number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    /// <summary>
    /// The class that handles the process of grouped submission.
    /// </summary>
    public class GroupedSubmissionManager : JobBusiness, IGroupedSubmissionManager
    {
        #region Member Viariable

        /// <summary>
        /// Static logger shared by all instances, used for debug traces and for errors that the
        /// methods log before swallowing or rethrowing them.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(GroupedSubmissionManager));
        /// <summary>
        /// Set once by the constructor and handed to InsertNonPrimarySubmission whenever
        /// AddNewNonPrimarySubmissions inserts links.
        /// </summary>
        private long _cachingJobID;

        #endregion Member Viariable

        /// <summary>
        /// Holds the job logger passed to the constructor; it has only a getter, so it cannot
        /// change after construction.
        /// </summary>
        protected IJobLogger BusinessLogger { get; } = null;

        #region Constructor

        /// <summary>
        /// Constructor Method.
        /// </summary>
        /// <param name="user">User's data.</param>
        /// <param name="jobLogger">Business logger.</param>
        /// <param name="cachingJobID">Identifier of Caching Job.</param>
        public GroupedSubmissionManager(TrsVwrUser user, IJobLogger jobLogger, long cachingJobID) : base(user)
        {
            // The user goes to JobBusiness; the inserts in this class pass CurrentUser.ID as the
            // acting user.
            BusinessLogger = jobLogger;
            _cachingJobID = cachingJobID;
        }

        #endregion Constructor

        /// <summary>
        /// Save every application submissions of dossier when dossier is updated by nightly job and switch to service.
        /// </summary>
        /// <param name="dbPrimaryEctdDossier">Primary eCTD dossier.</param>
        /// <param name="dmsPrimarySubmission">Submission from DMS.</param>
        /// <param name="dbPrimarySubmission">Existing submission.</param>
        /// <param name="internalAction">Submission action.</param>
        public virtual void SaveGroupedSubmission(EctdApplication dbPrimaryEctdDossier,
            UsSubmission dmsPrimarySubmission, UsSubmission dbPrimarySubmission, Action<Submission, EctdApplication> internalAction)
        {
            // Both dossier name and sequence number are read here and after the try block, so
            // neither argument may be null.
            _log.DebugFormat("Starting SaveGroupedSubmission for Dossier '{0}' at Sequence '{1}'.",
                dbPrimaryEctdDossier.Name, dmsPrimarySubmission.SequenceNumber);

            // Gathers the links that end up with both a positive dossier key and a positive
            // sequence key, first from the insert path and then from the update path; only these
            // get their metadata rewritten and cached.
            var processedNonPriSubs = new List<NonPrimarySubmissionInfo>();

            // Any exception from the steps below is logged and swallowed, so the caller never sees
            // a failure, and steps already finished, such as deletions, are not undone.
            try
            {
                //get all non-primary application numbers from DB
                var nonPriSubInfoDb = GetNonPrimarySubmissionInfoFromDb(dbPrimarySubmission);
                //get all non-primary application numbers from DMS.
                var nonPriSubInfo = ConvertToNonPrimarySubmissions(
                    dbPrimaryEctdDossier,
                    dmsPrimarySubmission);

                //delete all application from DB those are not related to primary application anymore.
                var deleteNonPriSubs = nonPriSubInfoDb.Where(item => !IsExistingNonPrimarySubInfoInList(nonPriSubInfo, item)).ToList();
                // Worked example: stored links (A, 0001) and (B, 0001), DMS links (B, 0001) and
                // (C, 0002); A is deleted, C is inserted and B is updated.
                DeleteNotExistingNonPriSubmissions(deleteNonPriSubs);

                //add the new related application by finding in db
                var insertSubInfo = nonPriSubInfo.Where(item => !IsExistingNonPrimarySubInfoInList(nonPriSubInfoDb, item)).ToList();
                // Returns only the inserted links that received a positive dossier key and
                // sequence key during the insert.
                var newNPriSub = AddNewNonPrimarySubmissions(dbPrimaryEctdDossier, dbPrimarySubmission, insertSubInfo);
                processedNonPriSubs.AddRange(newNPriSub);

                //update the existing related application info by finding in db
                var updateSubInfo = nonPriSubInfoDb.Where(item => IsExistingNonPrimarySubInfoInList(nonPriSubInfo, item)).ToList();
                // The update set is drawn from the stored list rather than the DMS list, so each
                // item carries the keys already saved for that link.
                var existingNonNPriSub = UpdateExistingNonPriSubmissions(dbPrimarySubmission, updateSubInfo);
                processedNonPriSubs.AddRange(existingNonNPriSub);

                // New links are handled before existing ones; each one gets the primary's metadata
                // rewritten for its own application and is passed to internalAction.
                foreach (var nonPriInfo in processedNonPriSubs)
                {
                    UpdateNonprimarySubmissionMetadata(dbPrimarySubmission, dmsPrimarySubmission, nonPriInfo, internalAction);
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("There is an error while save a grouped submission.", ex);
            }

            _log.DebugFormat("End SaveGroupedSubmission for Dossier '{0}' at Sequence '{1}'.",
                dbPrimaryEctdDossier.Name, dmsPrimarySubmission.SequenceNumber);
        }

        /// <summary>
        /// Check if US submission is version 3.3.
        /// </summary>
        /// <remarks>Preconditions</remarks>
        /// <param name="submission">US submission.</param>
        /// <returns>Return true if this is Us submission version 3.3, otherwise false.</returns>
        public virtual bool IsUsSubmissionVer33(Submission submission)
        {
            // Defaults to false, so a submission without region information is never treated as
            // version 3.3.
            var isVer33 = false;
            if (submission.RegionInformation != null)
            {
                // Both the region name and the version are compared ignoring case; once
                // RegionInformation is set, RegionName and RegionVersion must not be null, or
                // Equals throws.
                isVer33 = (submission.RegionInformation.RegionName.Equals("us", StringComparison.InvariantCultureIgnoreCase)
                           && submission.RegionInformation.RegionVersion.Equals("3.3", StringComparison.InvariantCultureIgnoreCase));
            }

            return isVer33;
        }

        /// <summary>
        /// Update all grouped submissions.
        /// </summary>
        /// <param name="dbDossier">Dossier</param>
        /// <param name="dbSubmissions">Existing dossiers in DB.</param>
        /// <param name="applicationNumbers">All the related application numbers.</param>
        /// <param name="internalAction">The function to cache submission.</param>
        /// <returns></returns>
        public virtual List<Submission> UpdateNonPrimarySubmissionInfo(EctdApplication dbDossier, IList<Submission> dbSubmissions,
            IList<string> applicationNumbers, Action<Submission, EctdApplication> internalAction)
        {
            // Works from a child dossier: for each application number it creates the child
            // submissions that stored links point to but that do not exist yet, then caches them.
            _log.DebugFormat("Starting UpdateNonPrimarySubmissionInfo for Dossier '{0}'.", dbDossier.Name);
            var submissions = new List<Submission>();

            // A null list skips all database work and returns an empty list.
            if (applicationNumbers != null)
            {
                try
                {
                    foreach (var item in applicationNumbers)
                    {
                        // Stored links that tie this dossier to a primary submission under the
                        // given application number; when there are none, that number is skipped.
                        var nonPriSubInfos = GetRelatedNonPRSubInfo(dbDossier, item);
                        if (nonPriSubInfos.Count > 0)
                        {
                            // The primary submissions those links point to; when none are found,
                            // no link of this number is processed.
                            var priSubmissions = GetRelatedPriSubmissions(nonPriSubInfos);
                            if (priSubmissions.Count > 0)
                            {
                                foreach (var nonPriSubInfo in nonPriSubInfos)
                                {
                                    // Set only when a child submission was found or created for
                                    // this link in this pass, so caching below runs only for links
                                    // changed here.
                                    var isNotDuplicateCachingLog = false;
                                    // Finds an existing child among the passed submissions by
                                    // sequence number, ignoring case.
                                    var npriSub = dbSubmissions.FirstOrDefault(e => string.Equals(e.SequenceNumber, nonPriSubInfo.SequenceNumber, StringComparison.InvariantCultureIgnoreCase));
                                    // Pairs the link with its primary through PriSequenceKey,
                                    // which holds the primary's SubmissionKey.
                                    var priSub = priSubmissions.FirstOrDefault(e => e.SubmissionKey == nonPriSubInfo.PriSequenceKey);
                                    ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                                    {
                                        // Only links whose sequence key is negative (child not yet
                                        // recorded) and whose primary was found are handled; links
                                        // with a zero or positive key are left alone and are not
                                        // cached.
                                        if (priSub != null && nonPriSubInfo.SequenceKey < 0)
                                        {
                                            // The link is stamped with this dossier's key and
                                            // name, which the conversion methods copy into the new
                                            // child submission.
                                            nonPriSubInfo.DossierKey = dbDossier.DossierKey;
                                            nonPriSubInfo.ApplicationName = dbDossier.Name;

                                            if (npriSub == null)
                                            {
                                                var insertResult = false;
                                                // The dossier stage picks the record kind: Archive
                                                // inserts a plain submission, and Published inserts
                                                // an in-progress one.
                                                if (dbDossier.Stage == DossierStage.Archive)
                                                {
                                                    npriSub = ConvertToArchivedSubmission(nonPriSubInfo, priSub);
                                                    insertResult = dbAccess.InsertSubmission(npriSub, CurrentUser.ID) > 0;
                                                }
                                                else if (dbDossier.Stage == DossierStage.Published)
                                                {
                                                    npriSub = ConvertToInprogressNPriSubmission(nonPriSubInfo, priSub);
                                                    insertResult = dbAccess.InsertInprogressSubmission(npriSub, CurrentUser.ID) > 0;
                                                }

                                                // The last cached date is written only when the
                                                // insert reported more than zero.
                                                if (insertResult)
                                                {
                                                    dbAccess.UpdateSubmissionLastCachedDate(npriSub.SubmissionKey, npriSub.LastModifiedDate);
                                                }

                                                // The returned list holds only submissions created
                                                // here; children that already existed are linked
                                                // below but not returned.
                                                submissions.Add(npriSub);
                                            }
                                            else
                                            {
                                                _log.Debug("Submission '" + npriSub.SequenceNumber + "' of '" + dbDossier.DisplayName + "' is existing.");
                                            }

                                            // Whether found or newly built, the child's key is
                                            // written back into the link, so a later pass sees a
                                            // non-negative key and skips it.
                                            if (npriSub != null)
                                            {
                                                isNotDuplicateCachingLog = true;
                                                nonPriSubInfo.SequenceKey = npriSub.SubmissionKey;
                                                dbAccess.UpdateNonPrimarySubmissionInfo(nonPriSubInfo);
                                            }
                                        }
                                    });

                                    // Worked example: link key -1, primary found, no child,
                                    // Published stage; an in-progress child is inserted and its
                                    // key is stored in the link; if that key is positive, the
                                    // primary is rebuilt and cached for this child.
                                    if (nonPriSubInfo.SequenceKey > 0 && isNotDuplicateCachingLog)
                                    {
                                        //build correctly submission data before caching a submission
                                        var npriSubBuilded = BuildPriSubmission(priSub, nonPriSubInfo, EctdProcessMode.RemoveFileData);
                                        // BuildPriSubmission returns null when the primary's
                                        // dossier cannot be loaded or the built result is not a
                                        // UsSubmission; caching is then skipped.
                                        if (npriSubBuilded != null)
                                        {
                                            // The stored primary serves as the database side and
                                            // the freshly built primary as the DMS side when the
                                            // child metadata is produced.
                                            UpdateNonprimarySubmissionMetadata(priSub, npriSubBuilded as UsSubmission, nonPriSubInfo, internalAction);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Unlike SaveGroupedSubmission, errors here are logged and rethrown, and
                    // children inserted before the failure remain.
                    _log.Error("There is an error while updating non-primary submissions.", ex);
                    throw ex;
                }
            }

            _log.DebugFormat("End UpdateNonPrimarySubmissionInfo for Dossier '{0}' with {1} new non-primary added to system.", dbDossier.Name, submissions.Count);
            return submissions;
        }

        /// <summary>
        /// This method is to build the correct submission information.
        /// </summary>
        /// <param name="priSubmission">The primary submission.</param>
        /// <param name="nonPriSubInfo">The non-primary info.</param>
        /// <param name="mode">EctdProcessMode.</param>
        /// <returns>Submission after building or null if not build</returns>
        private UsSubmission BuildPriSubmission(UsSubmission priSubmission, NonPrimarySubmissionInfo nonPriSubInfo, EctdProcessMode mode)
        {
            UsSubmission submission = null;
            EctdApplication priDossier = null;

            // Loads the primary's dossier by its key; if that is not an EctdApplication, the cast
            // yields null and the method returns null.
            ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => priDossier = e.GetDossier(priSubmission.DossierKey) as EctdApplication);

            if (priDossier != null)
            {
                // Builds the full primary submission through IEctdDossierService, resolved from
                // the DI container, in the given process mode; a result that is not a UsSubmission
                // becomes null.
                submission = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, Submission>(e =>
                    e.BuildSubmission(priDossier, priSubmission, mode)) as UsSubmission;
            }

            return submission;
        }

        /// <summary>
        /// Update non-primary submission into dms.
        /// </summary>
        /// <param name="dbPrimaySubmission">Connection submission.</param>
        /// <param name="dmsPrimarySubmission">Submission in DMS</param>
        /// <param name="nonPriInfo">Non-primary Info.</param>
        /// <param name="internalAction">The function to cache submission.</param>
        private void UpdateNonprimarySubmissionMetadata(UsSubmission dbPrimaySubmission, UsSubmission dmsPrimarySubmission, NonPrimarySubmissionInfo nonPriInfo, Action<Submission, EctdApplication> internalAction)
        {
            UsSubmission dmsSub = null;
            UsSubmission dbSub = null;
            EctdApplication dmsNonDossier = null;

            // Both sides start from their primary submission and are rewritten for the child's
            // application number, sequence number, keys and dossier.
            dmsSub = ConvertToNonPrimarySubmission(dmsPrimarySubmission, nonPriInfo);
            dbSub = ConvertToNonPrimarySubmission(dbPrimaySubmission, nonPriInfo);

            // Loads the child's own dossier through the link's dossier key; if it is missing or
            // not an EctdApplication, nothing is cached.
            ExecuteActionWithoutDbTransaction<IDossierDBAccess>(e => dmsNonDossier = e.GetDossier(nonPriInfo.DossierKey) as EctdApplication);

            if (dmsNonDossier != null)
            {
                _log.Debug("Start UpdateNonprimarySubmissionMetadata for Dossier '" + dmsNonDossier.Name + "' with Non-Grouped Submission " + nonPriInfo.SequenceNumber + ".");
                // The DMS-side copy replaces any entry under this sequence number in the dossier's
                // submissions, so internalAction sees the DMS version inside the dossier and the
                // database version as its first argument.
                dmsNonDossier.Submissions[nonPriInfo.SequenceNumber] = dmsSub;
                internalAction.Invoke(dbSub, dmsNonDossier);
                _log.Debug("End UpdateNonprimarySubmissionMetadata for Dossier '" + dmsNonDossier.Name + "' with Non-Grouped Submission " + nonPriInfo.SequenceNumber + ".");
            }
        }

        /// <summary>
        /// Get the related primary submissions of the specified non-primary submission info.
        /// </summary>
        /// <param name="nonPriSubInfos">All non-primary submission info.</param>
        /// <returns>The related primary submission of the dossier.</returns>
        protected virtual List<UsSubmission> GetRelatedPriSubmissions(List<NonPrimarySubmissionInfo> nonPriSubInfos)
        {
            // Thin virtual wrapper, so a derived class or test can replace the primary lookup for
            // a set of links.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<UsSubmission>>(
                e => e.GetRelatedPriSubmissions<UsSubmission>(nonPriSubInfos));
        }

        /// <summary>
        /// Get all related non-primary sub info of the specified application number from db.
        /// </summary>
        /// <param name="dbNPriDossier">Dossier in db.</param>
        /// <param name="applicationNumber">The applcation number linking to this primary submisssion.</param>
        /// <returns>non-primary sub info in list.</returns>
        protected virtual List<NonPrimarySubmissionInfo> GetRelatedNonPRSubInfo(EctdApplication dbNPriDossier, string applicationNumber)
        {
            // Thin virtual wrapper that returns the stored links between the given dossier and one
            // application number.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<NonPrimarySubmissionInfo>>(
                e => e.GetRelatedNonPRSubInfo(dbNPriDossier, applicationNumber));
        }

        /// <summary>
        /// Update the existing non-primary submissions.
        /// Updates the LastCachedDate of each submission and the caching date of its dossier.
        /// </summary>
        /// <param name="dbPrimaySubmission">Primary eCTD submission.</param>
        /// <param name="nonPriSubInfoList">All non-primary submission info.</param>
        /// <returns>Processed non-primary submissions.</returns>
        protected virtual List<NonPrimarySubmissionInfo> UpdateExistingNonPriSubmissions(UsSubmission dbPrimaySubmission, List<NonPrimarySubmissionInfo> nonPriSubInfoList)
        {
            var processedNonPriSubs = new List<NonPrimarySubmissionInfo>();

            // A null or empty list skips the database entirely and returns an empty list.
            if (nonPriSubInfoList != null && nonPriSubInfoList.Count > 0)
            {
                //update last cached date and caching date
                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                {
                    foreach (var item in nonPriSubInfoList)
                    {
                        // Links with a non-positive sequence key have no child submission to
                        // touch, so only the dossier update below can apply to them.
                        if (item.SequenceKey > 0)
                        {
                            // The child's last cached date becomes the primary's last modified
                            // date; the key is narrowed to int, so it must fit in int range.
                            dbAccess.UpdateSubmissionLastCachedDate((int)item.SequenceKey, dbPrimaySubmission.LastModifiedDate);
                        }

                        if (item.DossierKey > 0)
                        {
                            // The dossier's caching date uses the local clock, DateTime.Now,
                            // rather than a submission date.
                            dbAccess.UpdateLastCachingDateForDossier(item.DossierKey, DateTime.Now);
                        }
                    }
                });

                // Only links with both keys positive are returned, so links missing either key get
                // no metadata rewrite in SaveGroupedSubmission.
                processedNonPriSubs.AddRange(nonPriSubInfoList.Where(s => s.DossierKey > 0 && s.SequenceKey > 0));
            }

            return processedNonPriSubs;
        }

        /// <summary>
        /// This method is to insert a list of non-primary submissions.
        /// </summary>
        /// <param name="nonPrimarySubs">The submissions will be processed.</param>
        /// <param name="dbPrimaySubmission">The primary submission.</param>
        /// <param name="primaryEctdDossier">The primary ectd dossier.</param>
        /// <param name="cachingJobID">The identifier of caching job.</param>
        protected virtual void InsertNonPrimarySubmission(List<NonPrimarySubmissionInfo> nonPrimarySubs,
            UsSubmission dbPrimaySubmission, EctdApplication primaryEctdDossier, long cachingJobID)
        {
            // One database action covers the whole list; each item may get a child submission and
            // always gets a link row.
            ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
            {
                foreach (var item in nonPrimarySubs)
                {
                    UsSubmission arthurNonPriSubmission = null;
                    var insertResult = false;

                    // Items without a positive dossier key create no child submission but still
                    // reach the link insert with their sequence key unchanged.
                    if (item.DossierKey > 0)
                    {
                        if (primaryEctdDossier.Stage == DossierStage.Archive)
                        {
                            arthurNonPriSubmission = ConvertToArchivedSubmission(item, dbPrimaySubmission);
                            insertResult = dbAccess.InsertSubmission(arthurNonPriSubmission, CurrentUser.ID) > 0;
                        }
                        else if (primaryEctdDossier.Stage == DossierStage.Published)
                        {
                            arthurNonPriSubmission = ConvertToInprogressNPriSubmission(item, dbPrimaySubmission);
                            // In the Published stage, an archived submission with the same
                            // sequence number in the child dossier is reused by key instead of
                            // inserting an in-progress one.
                            var existingSubs = dbAccess.GetArchivedSubmissions(item.DossierKey,
                                new string[] { arthurNonPriSubmission.SequenceNumber }, null);

                            if (existingSubs != null && existingSubs.Count > 0)
                            {
                                arthurNonPriSubmission.SubmissionKey = existingSubs[0].SubmissionKey;
                            }
                            else
                            {
                                insertResult = dbAccess.InsertInprogressSubmission(arthurNonPriSubmission, CurrentUser.ID) > 0;
                            }
                        }
                    }

                    // Non-null whenever the dossier key is positive and the stage is Archive or
                    // Published, even if the insert reported no rows; the item then takes whatever
                    // SubmissionKey the object holds.
                    if (arthurNonPriSubmission != null)
                    {
                        item.SequenceKey = arthurNonPriSubmission.SubmissionKey;
                        dbAccess.UpdateSubmissionLastCachedDate(arthurNonPriSubmission.SubmissionKey, arthurNonPriSubmission.LastModifiedDate);
                        dbAccess.UpdateLastCachingDateForDossier(arthurNonPriSubmission.DossierKey, DateTime.Now);
                    }

                    // The link row is always written, tying the item to the primary's submission
                    // key and the primary dossier's key.
                    dbAccess.InsertNonPrimarySubmissionInfo(item, dbPrimaySubmission.SubmissionKey, primaryEctdDossier.DossierKey);

                }
            });
        }

        /// <summary>
        /// Convert the primary submission to non-primary submission.
        /// </summary>
        /// <param name="nonPrSubInfo">Specified non-primary submission.</param>
        /// <param name="dbPrimaySubmission">Primary submission in DB.</param>
        /// <returns>The converted nonprimary sumbmission based on specified primary submission.</returns>
        protected virtual UsSubmission ConvertToInprogressNPriSubmission(NonPrimarySubmissionInfo nonPrSubInfo, UsSubmission dbPrimaySubmission)
        {
            // In-progress children carry the primary's connection key, the link's application name
            // and all three dates of the primary; no dossier type is set.
            var receivedNonPrimarySub = new UsSubmission()
            {
                DossierKey = nonPrSubInfo.DossierKey,
                ConnectionKey = dbPrimaySubmission.ConnectionKey,
                SequenceNumber = nonPrSubInfo.SequenceNumber,
                ApplicationName = nonPrSubInfo.ApplicationName,
                LastCachedDate = dbPrimaySubmission.LastCachedDate,
                LastModifiedDate = dbPrimaySubmission.LastModifiedDate,
                CreationDate = dbPrimaySubmission.CreationDate,
                GroupedSubmissionType = GroupedSubmissionType.ChildOfGroupedSubmission
            };

            return receivedNonPrimarySub;
        }

        /// <summary>
        /// Convert the primary submission to non-primary submission.
        /// </summary>
        /// <param name="nonPrSubInfo">Specified non-primary submission.</param>
        /// <param name="dbPrimaySubmission">Primary submission in DB.</param>
        /// <returns>The converted nonprimary sumbmission based on specified primary submission.</returns>
        protected virtual UsSubmission ConvertToArchivedSubmission(NonPrimarySubmissionInfo nonPrSubInfo, UsSubmission dbPrimaySubmission)
        {
            // Archived children get no connection key or application name but are marked as eCTD;
            // dates again come from the primary.
            var archivedNonPrSub = new UsSubmission()
            {
                DossierKey = nonPrSubInfo.DossierKey,
                SequenceNumber = nonPrSubInfo.SequenceNumber,
                LastCachedDate = dbPrimaySubmission.LastCachedDate,
                LastModifiedDate = dbPrimaySubmission.LastModifiedDate,
                CreationDate = dbPrimaySubmission.CreationDate,
                GroupedSubmissionType = GroupedSubmissionType.ChildOfGroupedSubmission,
                DossierType = "eCTD"
            };

            return archivedNonPrSub;
        }

        /// <summary>
        /// Convert the primary submission to non-primary submission.
        /// </summary>
        /// <param name="priSubmission">Specified primary submission.</param>
        /// <param name="nonPriInfo">Non-primary submission info.</param>
        /// <returns>The converted nonprimary sumbmission based on specified primary submission.</returns>
        private UsSubmission ConvertToNonPrimarySubmission(UsSubmission priSubmission, NonPrimarySubmissionInfo nonPriInfo)
        {
            // Util.CopyTo yields the UsSubmission that is rewritten below; the rewrites are
            // applied to this returned object.
            var nonPrimarySubmission = Util.CopyTo<UsSubmission, UsSubmission>(priSubmission);
            var us33RegionInfo = nonPrimarySubmission?.RegionInformation as Us33Region;
            // Only region 3.3 information is rewritten; other regions keep the primary's values
            // except for the identity fields set at the end.
            if (us33RegionInfo != null)
            {
                // Update application number for region 3.3
                var applicationNumber =
                    us33RegionInfo.Metadatas.Where(m => string.Equals(m.Name, "application-number", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                // The application number is set both on the region object and in its metadata
                // entry, and only when that metadata entry exists.
                if (applicationNumber != null)
                {
                    us33RegionInfo.ApplicationNumber = nonPriInfo.ApplicationNumber;
                    applicationNumber.Value = nonPriInfo.ApplicationNumber;
                }

                // Update application type and submission type for region 3.3
                var appInfo = us33RegionInfo.Applications.Where(a => string.Equals(a.ApplicationNumber.Number,
                    nonPriInfo.ApplicationNumber, StringComparison.CurrentCultureIgnoreCase) && !a.IsContainingFiles).FirstOrDefault();

                if (appInfo != null)
                {
                    var appType =
                        us33RegionInfo.Metadatas.Where(m => string.Equals(m.Name, "application-type", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                    var subType =
                        us33RegionInfo.Metadatas.Where(m => string.Equals(m.Name, "submission-type", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

                    // Type and submission type are each updated only when their metadata entry
                    // exists, keeping the property and the metadata value in agreement.
                    if (appType != null)
                    {
                        us33RegionInfo.ApplicationType = appInfo.ApplicationNumber.ApplicationType;
                        appType.Value = appInfo.ApplicationNumber.ApplicationType;
                    }

                    if (subType != null)
                    {
                        us33RegionInfo.SubmissionType = appInfo.SubmissionType;
                        subType.Value = appInfo.SubmissionType;
                    }
                }
            }

            // The identity fields are set last so the copy belongs to the child dossier; the
            // link's sequence key is narrowed to int as the submission key.
            nonPrimarySubmission.DossierKey = nonPriInfo.DossierKey;
            nonPrimarySubmission.SequenceNumber = nonPriInfo.SequenceNumber;
            nonPrimarySubmission.SubmissionKey = (int)nonPriInfo.SequenceKey;
            nonPrimarySubmission.ApplicationName = nonPriInfo.ApplicationName;
            nonPrimarySubmission.GroupedSubmissionType = GroupedSubmissionType.ChildOfGroupedSubmission;
            nonPrimarySubmission.DossierType = "eCTD";

            return nonPrimarySubmission;
        }

        /// <summary>
        /// This function is to convert submissions of US's v3.3 region to NonPrimarySubmissionInfo.
        /// </summary>
        /// <param name="dmsSubmission">All Non-primary submission in DMS.</param>
        /// <param name="dbPrimaryEctdDossier">The dossier.</param>
        /// <returns>Converted info.</returns>
        protected virtual List<NonPrimarySubmissionInfo> ConvertToNonPrimarySubmissions(
            EctdApplication dbPrimaryEctdDossier,
            UsSubmission dmsSubmission)
        {
            var nonPriSubmissions = new List<NonPrimarySubmissionInfo>();
            // A null submission or one without region 3.3 information yields an empty list, which
            // makes SaveGroupedSubmission delete every stored link of the primary.
            var regionInfo = dmsSubmission?.RegionInformation as Us33Region;

            if (regionInfo != null)
            {
                try
                {
                    // Entries that contain files are left out; for example, entries NDA 000123
                    // with files and ANDA 000456 with submission 0003 and no files give one link,
                    // (000456, 0003).
                    var list = regionInfo.Applications.Select(x => x).Where(x => !x.IsContainingFiles).ToList();
                    foreach (var item in list)
                    {
                        nonPriSubmissions.Add(new NonPrimarySubmissionInfo()
                        {
                            ApplicationNumber = item.ApplicationNumber.Number,
                            SequenceNumber = item.SubmissionNumber,
                            ApplicationType = item.ApplicationNumber.ApplicationTypeCode
                        });
                    }

                    // Keys of the new links are filled from the database by connection key for
                    // Published dossiers or repository key for Archive dossiers; a deleted
                    // connection or repository, or any other stage, leaves them unfilled.
                    ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                    {
                        if (dbPrimaryEctdDossier.Stage == DossierStage.Published)
                        {
                            if (!dbPrimaryEctdDossier.Connection.IsDeleted)
                            {
                                dbAccess.FillDataToNonPrimarySubmissions(dbPrimaryEctdDossier.Connection.Key,
                            DossierStage.Published, nonPriSubmissions, default(KeyValuePair<string, string>));
                            }
                        }
                        else if (dbPrimaryEctdDossier.Stage == DossierStage.Archive)
                        {
                            if (!dbPrimaryEctdDossier.Repository.IsDeleted)
                            {
                                dbAccess.FillDataToNonPrimarySubmissions(
                                    dbPrimaryEctdDossier.Repository.Key,
                                    DossierStage.Archive, nonPriSubmissions, default(KeyValuePair<string, string>));
                            }
                        }
                    });
                }
                catch (System.Exception ex)
                {
                    // Rethrown with its stack intact; in SaveGroupedSubmission this reaches the
                    // outer catch, where it is logged again and swallowed.
                    _log.Error("There is an error while executing ConvertToNonPrimarySubmissions method.", ex);
                    throw;
                }
            }

            return nonPriSubmissions;
        }

        /// <summary>
        /// Get all non-primary submission info of a primary submission from DB.
        /// </summary>
        /// <param name="dbSubmission">Primary submission.</param>
        /// <returns>List of Non-primary submission info of db.</returns>
        protected virtual List<NonPrimarySubmissionInfo> GetNonPrimarySubmissionInfoFromDb(UsSubmission dbSubmission)
        {
            // Stored links are looked up by the primary submission's key.
            return ExecuteActionWithoutDbTransaction<IDossierDBAccess, List<NonPrimarySubmissionInfo>>(
                e => e.GetNonPrimarySubmissionInfo(dbSubmission.SubmissionKey));
        }

        /// <summary>
        /// Add new non-primary submission that where not existing.
        /// </summary>
        /// <param name="dbPrimaryEctdDossier">Primary dossier in db.</param>
        /// <param name="dbPrimaySubmission">Primary submission in db.</param>
        /// <param name="newNPrSubmissions">The new non-primary submissions need to be added.</param>
        /// <returns>Newly added non-primary submission.</returns>
        protected virtual List<NonPrimarySubmissionInfo> AddNewNonPrimarySubmissions(EctdApplication dbPrimaryEctdDossier,
            UsSubmission dbPrimaySubmission,
            List<NonPrimarySubmissionInfo> newNPrSubmissions)
        {
            var processedNonPriSubs = new List<NonPrimarySubmissionInfo>();

            // A null or empty list inserts nothing and returns an empty list.
            if (newNPrSubmissions != null && newNPrSubmissions.Count > 0)
            {
                try
                {
                    InsertNonPrimarySubmission(newNPrSubmissions, dbPrimaySubmission, dbPrimaryEctdDossier, _cachingJobID);
                    // Filtered after the insert, because InsertNonPrimarySubmission sets each
                    // item's sequence key.
                    processedNonPriSubs.AddRange(newNPrSubmissions.Where(s => s.DossierKey > 0 && s.SequenceKey > 0));
                }
                catch (System.Exception ex)
                {
                    _log.Error("There is an error while adding list of non-primary submissions.", ex);
                    // Logged and rethrown; the caller's own catch handles it next.
                    throw ex;
                }
            }

            return processedNonPriSubs;
        }

        /// <summary>
        /// Delete the non-primary submissions that are not existing anymore.
        /// </summary>
        /// <param name="deletedNonPrimarySubmissions">All non-primary submissions need to be deleted.</param>
        protected virtual void DeleteNotExistingNonPriSubmissions(List<NonPrimarySubmissionInfo> deletedNonPrimarySubmissions)
        {
            // A null or empty list does nothing.
            if (deletedNonPrimarySubmissions != null && deletedNonPrimarySubmissions.Count > 0)
            {
                ExecuteActionWithoutDbTransaction<IDossierDBAccess>(dbAccess =>
                {
                    // All links are deleted in one call before the per-dossier refreshes below.
                    dbAccess.DeleteNonPrimarySubmissions(deletedNonPrimarySubmissions);
                    foreach (var item in deletedNonPrimarySubmissions)
                    {
                        // Each dossier refresh has its own try block, so a failure is logged and
                        // the remaining dossiers are still updated.
                        try
                        {
                            if (item.DossierKey > 0)
                            {
                                // Recounts sequences and stamps the caching date only for links
                                // that name a positive dossier key.
                                dbAccess.UpdateSequenceCount(item.DossierKey);
                                dbAccess.UpdateLastCachingDateForDossier(item.DossierKey, DateTime.Now);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            _log.Error(ex);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Check if the specified non-primary submission info is existing in the specified list.
        /// </summary>
        /// <param name="nonPriSubInfo">A list of non-primary sub info.</param>
        /// <param name="specifiedItem">The specified non-primary sub info.</param>
        /// <returns>True if it is existing, otherwise false.</returns>
        protected virtual bool IsExistingNonPrimarySubInfoInList(List<NonPrimarySubmissionInfo> nonPriSubInfo, NonPrimarySubmissionInfo specifiedItem)
        {
            // A match needs equal application number and sequence number under plain,
            // case-sensitive Equals, so ("000456", "0003") and ("000456", "3") differ; list items
            // must have a non-null application number and sequence number.
            return nonPriSubInfo.FirstOrDefault(item =>
                item.ApplicationNumber.Equals(specifiedItem.ApplicationNumber) && item.SequenceNumber.Equals(specifiedItem.SequenceNumber)) != null;
        }
    }
}
