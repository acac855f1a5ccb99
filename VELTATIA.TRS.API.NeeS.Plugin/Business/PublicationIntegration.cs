/*
 * Wraps a publication-integration logic service for NeeS callers by turning its application trees
 * and summaries into NeeS models, and turning NeeS models back into logic objects. Collaborators
 * come from injected factory delegates and are cached on first property access. Tree requests run
 * NeeS model to ConvertToApplications, then the logic call, then ConvertToApplicationsModel and
 * back to a NeeS model. Summaries go through BindDataSummaryView and the recursive ConvertModel.
 * Both tree converters log and swallow their own exceptions, while ParseSubmisionInfo logs and
 * rethrows.
 */
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Pub.Main.Base;
using VELTATIA.TRS.Pub.Main.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration;
using Submission = VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration.Submission;
using log4net;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PublicationIntegration : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Cached instances filled by the lazy properties below. Nothing resets them, so the first
		/// resolved instance serves every later call on this object.
		/// </summary>
		private PublicationIntegrationLogic _publicationIntegrationLogic;		
		private IEctdApplication _ectdApplication;
		private IGrantedEctdApplication grantedEctdApplication;

        [Dependency]
        public Lazy<EctdApplicationDependency> ApplicationLogic { get; set; }

        public VELTATIA.TRS.Common.Package.Interface.ITrsApplication GetTrsApplication()
        {
            return ApplicationLogic.Value.TrsApplication.Value;
        }

        [Dependency]
        public Func<PublicationIntegrationLogic> GetPublicationIntegrationLogic { get; set; }

        protected PublicationIntegrationLogic PublicationIntegrationLogic
        {
            get
            {
                // The factory runs only while the cache is empty and a factory was injected. With
                // no factory the property returns null, and a later call on it, as in
                // ParseSubmisionInfo, throws NullReferenceException.
                if (_publicationIntegrationLogic == null && GetPublicationIntegrationLogic != null)
                {
                    _publicationIntegrationLogic = GetPublicationIntegrationLogic();
                }

                return _publicationIntegrationLogic;
            }
        }

        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationService { get; set; }

        protected IEctdApplication EctdApplication
        {
            get
            {
                // Same cache-on-first-use rule as PublicationIntegrationLogic: null is returned
                // when no factory was injected.
                if (_ectdApplication == null 
                    && GetEctdApplicationService != null)
                {
                    _ectdApplication = GetEctdApplicationService();
                }

                return _ectdApplication;
            }
        }
		
		    [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }

        protected IGrantedEctdApplication GrantedEctdApplication
        {
            get
            {
                // Resolved once per instance like the other cached collaborators, and null when
                // GetGrantedEctdApplication is not set.
                if (grantedEctdApplication == null
                    && GetGrantedEctdApplication != null)
                {
                    grantedEctdApplication = GetGrantedEctdApplication();
                }

                return grantedEctdApplication;
            }
        }

        /// <summary>
        /// Builds a lookup keyed by each entry's Key. An entry whose SubmissionId does not parse,
        /// or parses to zero or less, is skipped. A null list, or a duplicate Key, makes
        /// Hashtable.Add throw; the catch logs it and rethrows, so the caller gets the exception
        /// rather than a partial lookup.
        /// </summary>
        public Hashtable ParseSubmisionInfo(List<NeeSSubmissionInfoModel> submissioninfos)
        {
            Hashtable dictionary = new Hashtable();
            try
            {
                foreach (NeeSSubmissionInfoModel submissioninfo in submissioninfos)
                {
                    // A failed parse leaves the id at 0. Only SubmissionId gates the entry, so
                    // ApplicationId "abc" with SubmissionId "42" still adds an entry with
                    // application id 0 and submission id 42.
                    long.TryParse(submissioninfo.ApplicationId, out long appliactionId);
                    long.TryParse(submissioninfo.SubmissionId, out long submissionId);

                    if(submissionId > 0)
                    {
                        // Hashtable.Add also throws on a null Key, which the catch below rethrows
                        // as well. ModuleInfo is mapped to its bit-flag form by the logic service,
                        // so that service must be resolvable here.
                        dictionary.Add(submissioninfo.Key, new SubmissionInfo(appliactionId, submissionId, PublicationIntegrationLogic.convertToBitsEnum(submissioninfo.ModuleInfo), submissioninfo.Region, submissioninfo.Ich));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("ParseSubmisionInfo throws exception", ex);
                throw;
            }
            

            return dictionary;
        }

        public async Task<NeeSApplicationsModel> GetApplication(string region, CancellationToken token)
        {
            // ServiceHelper comes from the base class and is handed straight to the logic layer.
            // An exception from the logic call propagates, but ConvertToApplicationsModel never
            // throws.
            var applicationList = await PublicationIntegrationLogic.GetApplicationLogic(region, ServiceHelper, token);
            // Awaiting Task.FromResult just yields the converted model unchanged.
            return await Task.FromResult(await ConvertToApplicationsModel(applicationList));
        }

        public async Task<NeeSApplicationsModel> ExpandApplications(NeeSTreeApplicationModel treeApplicationModel, CancellationToken cancel)
        {
            // The incoming NeeS tree is mapped back to logic types first. If its list cannot be
            // converted, ConvertToApplications logs and returns an empty Applications, and the
            // expand call still runs with it.
            var treeApplication = new Pub.Region.Core.Base.Logic.Objects.Variables.PublicationIntegration.TreeApplication()
            {
                ListApplication = await ConvertToApplications(treeApplicationModel.ListApplication),
                type = treeApplicationModel.type
            };

            var applicationList = await PublicationIntegrationLogic.ExpandApplicationsLogic(treeApplication, ServiceHelper, cancel);
            return await Task.FromResult(await ConvertToApplicationsModel(applicationList));
        }

        private async Task<NeeSSubSummaryModel> BindDataSummaryView(long applicationId, string selectedSubName = null)
        {
            var subSummary = new NeeSSubSummaryModel();
            // selectedSubName passes through unchanged; null is the default when no submission is
            // selected.
            var subSummaryLogicModel = await PublicationIntegrationLogic.BindDataSummaryViewLogic(applicationId, selectedSubName);

            return await Task.FromResult(await ConvertToSummaryModel(subSummaryLogicModel));
        }

        public async Task<NeeSSubSummaryModel> GetSummaryByNode(long applicationId, string selectedSubName = null)
        {
            return await Task.FromResult(await BindDataSummaryView(applicationId, selectedSubName));
        }

        public async Task<List<string>> GetRegions()
        {
            // A null RegionDtdInfos makes the whole chain return null rather than an empty list. A
            // null entry contributes a null element. Names are upper-cased before Distinct, so
            // "eu", "EU", "us" give ["EU", "US"].
            return await Task.FromResult(GetTrsApplication().RegionDtdInfos?.Select(t => t?.RegionName.ToUpper())?.Distinct()?.ToList());
        }

        public async Task<NeeSApplicationsModel> ConvertToApplicationsModel(Applications applications)
        {
            NeeSApplicationsModel NeeSApplications = new NeeSApplicationsModel();
            try
            {
                // A null or empty input returns a freshly constructed model. A null
                // ListApplication throws inside the try and ends in the same fresh model after
                // logging.
                if (applications != null && applications.ListApplication.Count > 0)
                {
                    // The converted list is assigned to the result only after every entry
                    // succeeds. A failure part way through therefore returns the model without any
                    // of the converted entries.
                    List<NeeSApplicationModel> listApplications = new List<NeeSApplicationModel>();
                    foreach (var application in applications.ListApplication)
                    {
                        NeeSApplicationModel NeeSApplication = new NeeSApplicationModel();
                        NeeSApplication.Id = application.Id;
                        NeeSApplication.Name = application.Name;
                        NeeSApplication.IsApplication = application.IsApplication;
                        NeeSApplication.Visible = application.Visible;
                        NeeSApplication.Description = application.Description;
                        // Children is assigned only when the source has at least one child.
                        // Otherwise it keeps whatever default the model type gives it. Only three
                        // levels are copied: application, submission and metadata name.
                        if (application.Children != null && application.Children.Count > 0)
                        {
                            List<NeeSSubmissionModel> listSubmissions = new List<NeeSSubmissionModel>();
                            foreach (var submission in application.Children)
                            {
                                NeeSSubmissionModel NeeSSubmission = new NeeSSubmissionModel();
                                NeeSSubmission.Id = submission.Id;
                                NeeSSubmission.ApplicationId = submission.ApplicationId;
                                NeeSSubmission.IsSubmission = submission.IsSubmission;
                                NeeSSubmission.Name = submission.Name;
                                NeeSSubmission.Visible = submission.Visible;
                                // Metadata names are the leaf level; their own children, if any,
                                // are not walked.
                                if (submission.Children != null && submission.Children.Count > 0)
                                {
                                    List<NeeSMetaDataNameModel> listMetaDataNames = new List<NeeSMetaDataNameModel>();
                                    foreach (var dataname in submission.Children)
                                    {
                                        NeeSMetaDataNameModel NeeSMetaDataName = new NeeSMetaDataNameModel();
                                        NeeSMetaDataName.ApplicationId = dataname.ApplicationId;
                                        NeeSMetaDataName.ApplicationName = dataname.ApplicationName;
                                        NeeSMetaDataName.Id = dataname.Id;
                                        NeeSMetaDataName.Name = dataname.Name;
                                        NeeSMetaDataName.Visible = dataname.Visible;
                                        NeeSMetaDataName.IsMetaDataName = dataname.IsMetaDataName;
                                        NeeSMetaDataName.IsRegional = dataname.IsRegional;
                                        NeeSMetaDataName.SubmissionId = dataname.SubmissionId;
                                        NeeSMetaDataName.SubmissionName = dataname.SubmissionName;
                                        listMetaDataNames.Add(NeeSMetaDataName);
                                    }
                                    NeeSSubmission.Children = listMetaDataNames;
                                }
                                listSubmissions.Add(NeeSSubmission);
                            }
                            NeeSApplication.Children = listSubmissions;
                        }
                        listApplications.Add(NeeSApplication);
                    }
                    NeeSApplications.ListApplication = listApplications;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is not rethrown, so callers cannot
                // tell a failed conversion from an empty source.
                Log.Error($"ConvertToApplicationsModel thrown error {ex.Message}");
            }

            return await Task.FromResult(NeeSApplications);
        }

        public async Task<NeeSSubSummaryModel> ConvertToSummaryModel(SubSummary subSummary)
        {
            var subSummaryModel = new NeeSSubSummaryModel();
            
            // Conversion is synchronous; the Task wrapper only fits the async call chain in
            // BindDataSummaryView.
            return await Task.FromResult(ConvertModel(subSummary));
        }

        public async Task<Applications> ConvertToApplications(NeeSApplicationsModel applicationsModel)
        {
            var applications = new Applications();
            try
            {
                // Inverse of ConvertToApplicationsModel with the same null, empty and
                // partial-failure rules. The round trip in ExpandApplications carries only the
                // properties copied in both methods, so a field added to one must be added to the
                // other.
                if (applicationsModel != null && applicationsModel.ListApplication.Count > 0)
                {
                    List<Application> listApplications = new List<Application>();
                    foreach (var applicationModel in applicationsModel.ListApplication)
                    {
                        Application application = new Application();
                        application.Id = applicationModel.Id;
                        application.Name = applicationModel.Name;
                        application.IsApplication = applicationModel.IsApplication;
                        application.Visible = applicationModel.Visible;
                        // Description is copied at the application level only; submissions and
                        // metadata names have no description mapped in either direction.
                        application.Description = applicationModel.Description;
                        if (applicationModel.Children != null && applicationModel.Children.Count > 0)
                        {
                            List<Submission> listNeeSSubmissions = new List<Submission>();
                            foreach (var submissioModel in applicationModel.Children)
                            {
                                Submission NeeSSubmission = new Submission();
                                NeeSSubmission.Id = submissioModel.Id;
                                NeeSSubmission.ApplicationId = submissioModel.ApplicationId;
                                NeeSSubmission.IsSubmission = submissioModel.IsSubmission;
                                NeeSSubmission.Name = submissioModel.Name;
                                NeeSSubmission.Visible = submissioModel.Visible;
                                if (submissioModel.Children != null && submissioModel.Children.Count > 0)
                                {
                                    List<MetaDataName> listDataNames = new List<MetaDataName>();
                                    foreach (var datanameModel in submissioModel.Children)
                                    {
                                        // The same nine metadata-name fields as in
                                        // ConvertToApplicationsModel are copied, keeping the two
                                        // directions symmetric.
                                        MetaDataName NeeSMetaDataName = new MetaDataName();
                                        NeeSMetaDataName.ApplicationId = datanameModel.ApplicationId;
                                        NeeSMetaDataName.ApplicationName = datanameModel.ApplicationName;
                                        NeeSMetaDataName.Id = datanameModel.Id;
                                        NeeSMetaDataName.Name = datanameModel.Name;
                                        NeeSMetaDataName.Visible = datanameModel.Visible;
                                        NeeSMetaDataName.IsMetaDataName = datanameModel.IsMetaDataName;
                                        NeeSMetaDataName.IsRegional = datanameModel.IsRegional;
                                        NeeSMetaDataName.SubmissionId = datanameModel.SubmissionId;
                                        NeeSMetaDataName.SubmissionName = datanameModel.SubmissionName;
                                        listDataNames.Add(NeeSMetaDataName);
                                    }
                                    NeeSSubmission.Children = listDataNames;
                                }
                                listNeeSSubmissions.Add(NeeSSubmission);
                            }
                            application.Children = listNeeSSubmissions;
                        }
                        listApplications.Add(application);
                    }
                    applications.ListApplication = listApplications;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"ConvertToApplications thrown error {ex.Message}");
            }
            // On failure this returns the new Applications with no list assigned, which
            // ExpandApplications then passes to the logic layer.
            return await Task.FromResult(applications);
        }
        

        /// <summary>
        /// Copies Id, Name and Visible and recurses depth-first through Children, so the output
        /// tree has the same shape as the input. A null input gives an empty model rather than
        /// null.
        /// </summary>
        public NeeSSubSummaryModel ConvertModel(SubSummary subSummary)
        {
            NeeSSubSummaryModel neeSSubSummaryModel = new NeeSSubSummaryModel();

            if (subSummary != null)
            {
                neeSSubSummaryModel.Id = subSummary.Id;
                neeSSubSummaryModel.Name = subSummary.Name;
                neeSSubSummaryModel.Visible = subSummary.Visible;
                if (subSummary.Children != null && subSummary.Children.Count > 0)
                {
                    foreach (var subSumaryModel in subSummary.Children)
                    {
                        // Each child is added to the new model's own Children collection rather
                        // than assigned as a list. A null child is not skipped: the null check
                        // above turns it into an empty node. Recursion depth equals tree depth.
                        neeSSubSummaryModel.Children.Add(ConvertModel(subSumaryModel));
                    }
                }
            }

            return neeSSubSummaryModel;
        }
    }
}
