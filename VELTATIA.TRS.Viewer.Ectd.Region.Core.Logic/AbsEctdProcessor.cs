/*
 * Parses the submissions of an eCTD application. Process runs each submission through
 * ProcessSubmission on up to four parallel workers. ProcessSubmission fetches the regional and ICH
 * sources from the repository, asks the subclass for their DTD versions, and hands the sources to
 * region and ICH processors resolved from the DI container by a composite key. A submission with
 * no matching region processor gets an InvalidRegion through ProcessUnSupportedVersion.
 * Publishing-stage submissions then go through the optional post-submission processors, and the
 * optional post-application processors run once at the end in Order. ProcessGetDtdVersion is a
 * lighter pass that only records each submission's region DTD version.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Ectd.Region.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Ectd.ICH.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Linq;
using Environment = System.Environment;

namespace VELTATIA.TRS.Viewer.Ectd.Region.Core.Logic
{
    public abstract class AbsEctdProcessor : IEctdProcessor
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Every registered IArchivedIchDtdDetector, resolved once in the constructor, is available
        /// to subclasses for ICH version detection.
        /// </summary>
        protected List<IArchivedIchDtdDetector> _ichDtdDetectors = null;
        private string[] Modules = new string[] { "1", "2", "3", "4", "5" };

        protected AbsEctdProcessor()
        {
            _ichDtdDetectors = DIContainerAccess.Instance.ResolveAll<IArchivedIchDtdDetector>();
        }

        protected abstract string GetIchDTDVersion(object source);
        protected abstract string GetRegionDTDVersion(object source);
        public abstract string GetSubmissionName(object source);


        /// <summary>
        /// PostSubProcessor object
        /// </summary>
        protected virtual List<IPostSubProcessor> PostSubProcessors
        {
            // The default null means ProcessSubmission's call to PostProcessSubmission does
            // nothing unless a subclass overrides this.
            get { return null; }
        }

        /// <summary>
        /// PostAppProcessor object
        /// </summary>
        protected virtual List<IPostAppProcessor> PostAppProcessors
        {
            // The default null makes PostProcessApplication a no-op unless a subclass overrides
            // this.
            get { return null; }
        }

        /// <summary>
        /// Reports whether any node content of the submission is an Ectd4NodeContent whose Module
        /// matches the given name case-insensitively. Any exception is logged and treated as false.
        /// </summary>
        private bool HasModule(Submission submission, string module)
        {
            try
            {
                string dossierType = !string.IsNullOrEmpty(submission.DossierType) ? submission.DossierType : submission.Dossier.DossierType;
                if (dossierType != "eCTD4")
                {
                    return submission.AllNodeContent.Values.Any(x => x.Any(content => content is Ectd4.Region.Entity.Ectd4NodeContent && ((content as Ectd4.Region.Entity.Ectd4NodeContent).Module.ToUpper() == module.ToUpper())));
                }

                return submission.AllNodeContent.Values.Any(x => x.Any(content => content is Ectd4.Region.Entity.Ectd4NodeContent && ((content as Ectd4.Region.Entity.Ectd4NodeContent).Module.ToUpper() == module.ToUpper())));
            }
            catch (Exception ex)
            {
                _log.Error("GetModuleFromContent", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false if any submission threw, either in the parallel loop or in the final retry
        /// of the last submission. It throws when the repository is null, or when the application
        /// has no submissions, because Last() is called on the empty collection.
        /// </summary>
        public virtual bool Process(Entity.EctdApplication ectd, IEctdRepository repository,
                                    Entity.EctdProcessMode mode = EctdProcessMode.Full,
                                    string langCode = "", string expandNodeId = "", string module = "", ReadModeType readMode = ReadModeType.Full, int nextLeaf = -1, bool runPostApp = true)
        {
            bool isError = false;
            bool lastSequenceProcessed = false;
            OperationContext currentServiceContext = OperationContext.Current;
            Dictionary<string, bool> firstLevelModules = new Dictionary<string, bool>();

            // An empty module argument means all five first-level modules. Otherwise the
            // comma-separated list is used as is, so "M1,M3" gives two entries.
            string[] modules = string.IsNullOrEmpty(module)
                ? new[] { "M1", "M2", "M3", "M4", "M5" }
                : module.Split(new[] { ',' });

            if (repository == null)
                throw new Exception(@"Can't open dossier. Please try to open it again.");

            // Add first level modules
            firstLevelModules.Add("M1", false);
            firstLevelModules.Add("M2", false);
            firstLevelModules.Add("M3", false);
            firstLevelModules.Add("M4", false);
            firstLevelModules.Add("M5", false);

            // Caps parallelism at the smaller of the core count and four. For example, 8 cores
            // give 4 workers and 2 cores give 2.
            int maxDegree = Environment.ProcessorCount;

            // The last entry in the dictionary's enumeration order is tracked so that it can be
            // processed after the loop if the loop never reached it.
            var lastSequence = ectd.Submissions.Values.Last();

            Parallel.ForEach(ectd.Submissions.ToList(), new ParallelOptions
            {
                MaxDegreeOfParallelism = maxDegree < 4 ? maxDegree : 4
            }, (sub, loopState) =>
            {
                try
                {
                    using (LogTimerFactory.DMSTimer(_log, "Process: Submission " + sub.Value.SequenceNumber))
                    {
                        _log.Debug(
                            "*********** START: Processing " + sub.Key + " of " + ectd.Name + ".");

                        if (loopState.IsStopped)
                        {
                            _log.Debug("*********** The processing " + sub.Key + " of " +
                                       ectd.Name + " is stopped.");
                            return;
                        }

                        // The flags only become true in partial metadata reads without an
                        // expandNodeId. Once every first-level module has been seen in some
                        // processed submission, the loop is stopped and the remaining submissions
                        // are skipped.
                        if (firstLevelModules["M1"] && firstLevelModules["M2"] && firstLevelModules["M3"] &&
                            firstLevelModules["M4"] && firstLevelModules["M5"])
                        {
                            loopState.Stop();
                            return;
                        }

                        // Set OperationContext
                        OperationContext.Current = currentServiceContext;

                        ProcessSubmission(sub.Value, ectd, modules, repository, mode, langCode, expandNodeId, module,readMode,ref nextLeaf);
                        if (sub.Value.SequenceNumber == lastSequence.SequenceNumber)
                        {
                            lastSequenceProcessed = true;
                        }

                        if (string.IsNullOrEmpty(expandNodeId) && mode == EctdProcessMode.Partial &&
                            (readMode == ReadModeType.BothMetaData ||
                             readMode == ReadModeType.Metadata))
                        {
                            // Each module is checked only until it has been found once, which
                            // avoids repeating HasModule scans for modules already seen.
                            if (!firstLevelModules["M1"] && HasModule(sub.Value, "M1"))
                            {
                                firstLevelModules["M1"] = true;
                            }

                            if (!firstLevelModules["M2"] && HasModule(sub.Value, "M2"))
                            {
                                firstLevelModules["M2"] = true;
                            }

                            if (!firstLevelModules["M3"] && HasModule(sub.Value, "M3"))
                            {
                                firstLevelModules["M3"] = true;
                            }

                            if (!firstLevelModules["M4"] && HasModule(sub.Value, "M4"))
                            {
                                firstLevelModules["M4"] = true;
                            }

                            if (!firstLevelModules["M5"] && HasModule(sub.Value, "M5"))
                            {
                                firstLevelModules["M5"] = true;
                            }
                        }

                        _log.Debug("*********** END: Processing " + sub.Key + " of " + ectd.Name + ".");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("There is an error during processing " + sub.Key + " of " + ectd.Name, ex);
                    isError = true;
                    if (loopState.IsStopped)
                    {
                        loopState.Stop();
                    }

                }
            });

            // This covers the case where the loop stopped before the last submission ran, and also
            // the case where it threw there. The call runs sequentially on the calling thread.
            if (!lastSequenceProcessed)
            {
                try
                {
                    ProcessSubmission(lastSequence, ectd, modules, repository, mode, langCode, expandNodeId, module, readMode, ref nextLeaf);
                }
                catch (Exception ex)
                {
                    _log.Error("There is an error during processing " + lastSequence.SequenceNumber + " of " + ectd.Name, ex);
                    isError = true;
                }
            }

            // The language code is stored after processing, and ProcessSubmission passes it to the
            // region processor by reference.
            ectd.LanguageCode = langCode;

            //log view dossier 
            _log.Debug(string.Format("*********** The number of submissions count {0} after processing.",
                ectd.Submissions.Count));

            // Post processor
            if (runPostApp)
                PostProcessApplication(ectd);

            return isError != true;
        }

        /// <summary>
        /// In HashCode read mode only the sources are fetched and nothing else happens. When the
        /// ICH source is null, neither region nor ICH processing runs, but the version and
        /// cache-date updates still do.
        /// </summary>
        private void ProcessSubmission(Submission submission, EctdApplication ectd, string[] modules, IEctdRepository repository, EctdProcessMode mode,
            string langCode, string expandNodeId, string module, VELTATIA.TRS.Viewer.Ectd.Entity.ReadModeType readMode, ref int nextLeaf)
        {
            var regionSource = repository.GetRegionSource(submission, ectd);
            var ichSource = repository.GetIchSource(submission, ectd);
            if (readMode != ReadModeType.HashCode)
            {
                var regionDtdVersion = GetRegionDTDVersion(regionSource);
                var ichDtdVersion = GetIchDTDVersion(ichSource);

                submission.IchVersion = ichDtdVersion;

                // The cache date is moved to now only when it is older than the last modification.
                // For example, cached on day 1 and modified on day 3 gives now, while cached on
                // day 3 and modified on day 1 is left unchanged.
                if (submission.LastCachedDate < submission.LastModifiedDate)
                    submission.LastCachedDate = DateTime.Now;

                if (ichSource != null)
                {
                    string dossierType = StringHelper.ToSentenceCase(ectd.DossierType);

                    // Process for regional
                    IRegionProcessor regionProcessor = null;
                    if (regionSource != null && !string.IsNullOrEmpty(regionDtdVersion))
                    {
                        // The key joins the upper-cased region, the region DTD version, the
                        // sentence-cased dossier type and the stage name. For example, region "eu"
                        // with version "3.0.4" produces a key beginning "EU3.0.4".
                        regionProcessor = DIContainerAccess.Instance.Resolve<IRegionProcessor>(
                            string.Format("{0}{1}{2}{3}",
                                          ectd.Region.ToUpper(),
                                            regionDtdVersion,
                                            dossierType,
                                            ectd.Stage));
                    }

                    if (regionProcessor != null)
                    {
                        regionProcessor.Process(submission, regionSource, ref langCode, mode, expandNodeId, readMode, nextLeaf, module);
                        submission.IsProcessed = true;
                    }
                    else
                    {
                        // When no processor is resolved, including when the version or source is
                        // missing, the submission is marked through ProcessUnSupportedVersion
                        // instead of being flagged as processed here.
                        ProcessUnSupportedVersion(submission, regionDtdVersion);
                    }

                    // Process for ICH
                    if (mode != EctdProcessMode.Region)
                    {
                        // ICH processing is skipped only when every requested module equals the
                        // name of ModuleType.Module2. The default list "M1".."M5" always passes
                        // this check.
                        if (modules.Any(m => m != ModuleType.Module2.ToString()))
                        {
                            // The ICH key is "ICH" followed by the ICH DTD version, the
                            // sentence-cased dossier type and the stage. The submission is marked
                            // processed even if no processor is resolved.
                            IIchProcessor ichProcessor = DIContainerAccess.Instance.Resolve<IIchProcessor>(
                                string.Format("ICH{0}{1}{2}",
                                              ichDtdVersion,
                                                dossierType,
                                                ectd.Stage));

                            if (ichProcessor != null)
                                ichProcessor.Process(submission, repository, ichSource, langCode, mode, expandNodeId, readMode, module, nextLeaf);

                            submission.IsProcessed = true;
                        }

                        // Post-submission processors run only in the Publishing stage, only in a
                        // mode other than Region, and only when an ICH source exists.
                        if (ectd.Stage == DossierStage.Publishing)
                        {
                            PostProcessSubmission(submission);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Each submission's region DTD version is stored in RegionalObjectId. When ignoreError is
        /// false, the first failure stops the loop, though iterations already running still finish.
        /// Either way, any failure makes the result false.
        /// </summary>
        public virtual bool ProcessGetDtdVersion(Entity.EctdApplication ectd, IEctdRepository repository, bool ignoreError)
        {
            bool isError = false;

            if (repository == null)
                throw new Exception(@"Can't open dossier. Please try to open it again.");


            Parallel.ForEach(ectd.Submissions, (sub, loopState) =>
            {
                try
                {
                    _log.Debug(string.Format("*********** START: Processing get Dtd version {0} of {1}.", sub, ectd.Name));

                    if (loopState.IsStopped)
                    {
                        _log.Debug(string.Format("*********** The processing {0} of {1} is stopped.", sub, ectd.Name));
                        return;
                    }

                    var regionSource = repository.GetRegionSource(sub.Value, ectd);
                    // Resolve the region DTD version for this submission
                    var regionDTDVersion = GetRegionDTDVersion(regionSource);

                    sub.Value.RegionalObjectId = regionDTDVersion;

                    _log.Debug(string.Format("*********** END: Processing {0} of {1}.", sub, ectd.Name));

                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("There is an error during processing get Dtd version {0} of {1}", sub, ectd.Name), ex);
                    isError = true;
                    if (!ignoreError && !loopState.IsStopped)
                    {
                        loopState.Stop();
                    }
                }
            });

            return isError != true;
        }

        /// <summary>
        /// An InvalidRegion carrying the version is attached only when the version is non-empty and
        /// the submission has a dossier. An empty version only logs a warning and leaves
        /// RegionInformation unchanged. Exceptions are logged and swallowed.
        /// </summary>
        protected virtual void ProcessUnSupportedVersion(Submission submission, string dtdVersion)
        {
            try
            {
                if (!string.IsNullOrEmpty(dtdVersion))
                {
                    if (submission != null && submission.Dossier != null)
                    {
                        var currentDossier = submission.Dossier;
                        InvalidRegion unknownRegion = new InvalidRegion();
                        // Both DTDVersion and RegionVersion receive the same unsupported version
                        // string.
                        unknownRegion.DTDVersion = unknownRegion.RegionVersion = dtdVersion;
                        submission.RegionInformation = unknownRegion;

                        // Draft and Publishing log the same message with different wording for the
                        // version kind. Compilation logs a stage-level message, and any other
                        // stage logs nothing.
                        switch (currentDossier.Stage)
                        {
                            case DossierStage.Draft:
                                _log.Error("Dossier " + currentDossier.Name + ": Submission " + submission.SequenceNumber +
                                   " was created with " + currentDossier.Region + " DTD Specification Version " + dtdVersion +
                                   ", which current version of Viewer does not support.");
                                break;
                            case DossierStage.Publishing:
                                _log.Error("Dossier " + currentDossier.Name + ": Submission " + submission.SequenceNumber +
                                  " was created with " + currentDossier.Region + " Template Version " + dtdVersion +
                                  ", which current version of Viewer does not support.");
                                break;
                            case DossierStage.Compilation:
                                _log.Error(string.Format("Don't support dossier {0} with Dossier Stage as {1}", currentDossier.Name, currentDossier.Stage));
                                break;
                        }
                    }
                }
                else
                {
                    _log.Warn("DTD or Template version of " + submission?.SequenceNumber + " is null or empty.");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        protected virtual void RemoveSubmissionsNotExisting(EctdApplication ectd)
        {
            // Keeps only entries with a value and RegionInformation, which includes submissions
            // given an InvalidRegion, and re-keys them by SequenceNumber. Duplicate sequence
            // numbers make ToDictionary throw.
            ectd.Submissions = ectd.Submissions.Where(e => e.Value != null && e.Value.RegionInformation != null).Select(e => e.Value).ToDictionary(e => e.SequenceNumber);
        }

        protected virtual void PostProcessApplication(EctdApplication ectd)
        {
            try
            {
                if (this.PostAppProcessors != null)
                {
                    // Processors run in ascending Order. An exception in one skips all later ones,
                    // and it is logged rather than rethrown.
                    foreach (var pp in PostAppProcessors.OrderBy(e => e.Order))
                    {
                        pp.PostProcess(ectd);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error in PostProcessApplication.", ex);
            }
        }

        protected virtual void PostProcessSubmission(Submission sub)
        {
            try
            {
                // Submissions without RegionInformation are skipped. The same exception rule
                // applies as for the application-level processors.
                if (sub != null && sub.RegionInformation != null)
                {
                    if (this.PostSubProcessors != null)
                    {
                        foreach (var pp in PostSubProcessors.OrderBy(e => e.Order))
                        {
                            pp.PostProcess(sub);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error in PostProcessSubmission.", ex);
            }
        }

        protected virtual bool ValidateSource(object source)
        {
            return source is System.Xml.Linq.XDocument;
        }

        /// <summary>
        /// Detectors are tried in list order, and the first non-empty version wins. A null or empty
        /// list, or no match, gives an empty string.
        /// </summary>
        protected virtual string GetDtdVersion<T>(object xmlDocument, List<T> detectors) where T : ITemplateDtdDetector
        {
            if (detectors != null && detectors.Count > 0)
            {
                foreach (var detector in detectors)
                {
                    string version = detector.GetDtdVersion(xmlDocument);
                    if (!string.IsNullOrEmpty(version))
                    {
                        return version;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This works like GetDtdVersion but asks each detector for the submission name, so the
        /// detector order decides which name is returned.
        /// </summary>
        protected virtual string GetSubmissionName<T>(object xmlDocument, List<T> detectors) where T : ITemplateDtdDetector
        {
            if (detectors != null && detectors.Count > 0)
            {
                foreach (var detector in detectors)
                {
                    string version = detector.GetSubmissionName(xmlDocument);
                    if (!string.IsNullOrEmpty(version))
                    {
                        return version;
                    }
                }
            }

            return string.Empty;
        }
    }
}
