using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using Enums = VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class NewAppSubFromPublication : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private NewEctdFromPublicationLogic _newEctdFromPublicationLogic;
        private IObjectGenerator _objectGenerator;
        [Dependency]
        public Func<NewEctdFromPublicationLogic> GetNewEctdFromPublicationLogic
        {
            get; set;
        }

        protected NewEctdFromPublicationLogic NewEctdFromPublicationLogic
        {
            get
            {
                // Created once on first use; stays null if no factory was injected.
                if (_newEctdFromPublicationLogic == null && GetNewEctdFromPublicationLogic != null)
                {
                    _newEctdFromPublicationLogic = GetNewEctdFromPublicationLogic();
                }
                return _newEctdFromPublicationLogic;
            }
        }

        [Dependency]
        public Func<IEctdApplication, IPrivileges, IGrantedEctdApplication> CreateGrantedEctdApplication
        { get; set; }

        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc
        { get; set; }

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator
        { get; set; }

        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        public async Task<(long, List<SubmissionMessage>)> CreateNewAppSubFromPub(NewAppSubFromPublicationModel appModel)
        {
            // Stays (-1, empty list) if the process type matches neither case or no submission was
            // created.
            var result = ((long)-1, new List<SubmissionMessage>());
            
            try
            {
                // Region and Ich are expected as "name version" split on a single space. Fewer
                // than two tokens throws IndexOutOfRangeException, which is logged and rethrown
                // below.
                var regionVersionString = appModel.Region.Split(' ');
                var ichVersionString = appModel.Ich.Split(' ');


                // The package lookup uses the lower-cased region name, while the template and
                // configuration lookups below use it as given.
                var regionMefPackage = NewEctdFromPublicationLogic.FindRegionMefPackage(regionVersionString[0].ToLower(), regionVersionString[1]);
                if (regionMefPackage == null)
                {
                    throw new Exception("Failed to find target regional! " + regionVersionString[0] + " - " + regionVersionString[1]);
                }
                // Only the version token of the ICH string is used; its name part is ignored.
                var ichMefPackage = NewEctdFromPublicationLogic.FindIchMefPackage(ichVersionString[1]);
                if (ichMefPackage == null)
                {
                    throw new Exception("Failed to find target ICH! " + ichVersionString[1]);
                }

                var regionTemplate = regionMefPackage.EctdTemplate.GetEctdTemplatesByCategory("REGIONAL", regionVersionString[0], regionVersionString[1]);
                // The ICH template name comes from configuration keyed by region name and version,
                // so each region can choose its own ICH template.
                var ichTemplateName = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", regionVersionString[0], regionVersionString[1], "ICH");
                var ichTemplate = ichMefPackage.EctdTemplate.GetEctdTemplatesByCategory("ICH", ichTemplateName, ichVersionString[1]);
                var regionDtd = regionMefPackage.EctdRegionDtd;
                var region = regionDtd.Creation();
                var originPubIdCollection = new ArrayList();
                ISubmission submission = null;
                for (int i = 0; i < appModel.Publication.Length; i++)
                {
                    originPubIdCollection.Add(appModel.Publication[i].PublicationID);
                }

                long appID = -1;
                IEctdApplication newEctdApplication = null;
                switch ((ApplicationProcessType)appModel.ApplicationProcess)
                {
                    case ApplicationProcessType.New:
                        var data = GetCreateApplicationInfo(appModel, regionTemplate, ichTemplate);
                        newEctdApplication = region.CreateApplication(data) as IEctdApplication;
                        // The submission info is built before the application exists, so the
                        // application is attached only after CreateApplication returns.
                        data.CreateSubmissionInfo.Application = newEctdApplication;
                        // The submission info is registered in the regional package before the
                        // submission is created from it.
                        regionMefPackage.RegisterInstance(typeof(ICreateSubmissionInfo), data.CreateSubmissionInfo);
                        submission = region.CreateSubmissionFromPublication(data.CreateSubmissionInfo, originPubIdCollection);
                        AssignPrivilege(newEctdApplication);
                        // For a new application the returned identifier is the application ID, not
                        // the submission ID.
                        appID = newEctdApplication.ID;
                        break;
                    case ApplicationProcessType.Existing:
                        newEctdApplication = GetEctdApplicationFunc().Open(appModel.ApplicationName);
                        var submissionInfo = GetCreateSubmissionInfo(appModel, regionTemplate, ichTemplate);
                        regionMefPackage.RegisterInstance(typeof(ICreateSubmissionInfo), submissionInfo);
                        // The inherit-ICH flag is copied only when the regional DTD offers that
                        // option; otherwise it keeps its default.
                        if (regionDtd.OptionToInheritIchMetadata)
                        {
                            submissionInfo.EnableToInheritIch = appModel.EnableToInheritIch;
                        }
                        submissionInfo.Application = newEctdApplication;
                        var existingSubmission = GetInheritedSubmissions(appModel, newEctdApplication);
                        // Replaces the empty inherited list set in GetCreateSubmissionInfo.
                        submissionInfo.InheritingSubmissions = existingSubmission.Cast<ISubmission>().ToArray();
                        submission = region.CreateSubmissionFromPublication(submissionInfo, originPubIdCollection);
                        // For an existing application the returned identifier is the new
                        // submission's ID, not the application ID as in the New branch; callers
                        // must tell the two apart by process type.
                        appID = submission.ID;
                        break;
                    default:
                        break;
                }

                if (submission != null)
                {
                    var submissionMessage = new List<SubmissionMessage>();
                    foreach (var item in submission.Messages)
                    {
                        // A JSON round trip maps each message onto SubmissionMessage by property
                        // name; properties SubmissionMessage lacks are dropped.
                        var serialised = JsonConvert.SerializeObject(item);
                        var item2 = JsonConvert.DeserializeObject<SubmissionMessage>(serialised);
                        submissionMessage.Add(item2);
                    }
                    result = (appID, submissionMessage);
                }
            }
            catch (Exception e)
            {
                Log.Error("CreateNewAppSubFromPub throws exception", e);
                throw;
            }

            // Nothing here is awaited; the result is computed synchronously and wrapped in a
            // completed task.
            return await Task.FromResult<(long, List<SubmissionMessage>)>(result);
        }

        private ICreateApplicationInfo GetCreateApplicationInfo(NewAppSubFromPublicationModel appModel, IEnumerable<IEctdTemplate> regionTemplate, IEnumerable<IEctdTemplate> ichTempldate)
        {
            var applicationName = appModel.ApplicationName.Trim();
            var applicationDescription = appModel.ApplicationDescription.Trim();
            var newAppRequest = new VELTATIA.TRS.Common.Region.Core.Base.Logic.CreateApplicationInfo
            {
                Name = applicationName,
                Description = applicationDescription
            };

            var createSubmissionInfo = GetCreateSubmissionInfo(appModel, regionTemplate, ichTempldate);

            newAppRequest.CreateSubmissionInfo = createSubmissionInfo;

            return newAppRequest;
        }

        private ICreateSubmissionInfo GetCreateSubmissionInfo(NewAppSubFromPublicationModel appModel, IEnumerable<IEctdTemplate> regionTemplate, IEnumerable<IEctdTemplate> ichTempldate)
        {
            // A non-numeric sequence throws FormatException; leading zeros are lost, so "0003"
            // becomes 3.
            var sequenceNumber = Convert.ToInt32(appModel.Sequence.Trim());
            var submissionStatus = Convert.ToInt32(appModel.SubmissionStatus);
            // Local time, not UTC.
            var submissionDate = DateTime.Now;
            // Null when no template matched.
            var ichTemplate = ichTempldate.FirstOrDefault();
            var regionalTemplate = regionTemplate.FirstOrDefault();
            var existingSubmissions = new SubmissionCollection();
            var newSubmissionRequest = new VELTATIA.TRS.Common.Region.Core.Base.Logic.CreateSubmissionInfo
            {
                SequenceNumber = sequenceNumber,
                Status = submissionStatus,
                SubmissionDate = submissionDate,
                ICHTemplate = ichTemplate,
                RegionalTemplate = regionalTemplate,
                InheritingSubmissions = existingSubmissions.Cast<ISubmission>().ToArray(),
                CopyExistingVirtualLinks = appModel.CopyExistingVirtualLinks,
                RenditionType = (Enums.RenditionType)appModel.RenditionType,
                IsDetached = Convert.ToInt32(appModel.IsDetached)
            };


            return newSubmissionRequest;

        }

        private SubmissionCollection GetInheritedSubmissions(NewAppSubFromPublicationModel appModel, IEctdApplication application)
        {
            var inheritingSubmissions = new SubmissionCollection();
            foreach (var item in appModel.InheritFromSubmissions)
            {
                // Each ID is converted with Convert.ToInt32. Submissions without an application
                // are skipped silently rather than failing.
                var parentSubmission = application.GetSubmission(Convert.ToInt32(item));
                if (parentSubmission.Application != null)
                {
                    inheritingSubmissions.Add(parentSubmission);
                }
            }
            return inheritingSubmissions;
        }

        private void AssignPrivilege(IEctdApplication app)
        {
            Privileges privileges = new Privileges(typeof(Enums.AccessPrivileges));
            privileges.SetPrivilege(Enums.AccessPrivileges.Edit, true);
            privileges.SetPrivilege(Enums.AccessPrivileges.Create, true);
            privileges.SetPrivilege(Enums.AccessPrivileges.Delete, true);
            // Loops over every module from Resources through RegionalDataSpecificToModule
            // inclusive, so any enum member placed between them also gets these rights.
            for (Enums.Modules i = Enums.Modules.Resources; i <= Enums.Modules.RegionalDataSpecificToModule; i++)
            {
                privileges.SetPrivilege(privileges.GetModulePrivEnum(i, Enums.AccessPrivileges.EditAll), true);
                privileges.SetPrivilege(privileges.GetModulePrivEnum(i, Enums.AccessPrivileges.Compare), true);
                privileges.SetPrivilege(privileges.GetModulePrivEnum(i, Enums.AccessPrivileges.ViewAll), true);
            }
            privileges.SetPrivilege(Enums.AccessPrivileges.BlockSetHardLink, true);
            privileges.SetPrivilege(Enums.AccessPrivileges.BlockSetPhysicalFile, true);

            // The rights are granted to the currently logged-in user only.
            CreateGrantedEctdApplication(app, privileges).Grant(GetServiceHelper().LoginService.User);
        }

        public override void Dispose()
        {
            // Only the cached logic is released; the cached object generator is kept.
            _newEctdFromPublicationLogic = null;
        }
    }
}
