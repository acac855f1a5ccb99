/*
 * Turns job option interfaces into API models. ToModel copies each readable IJobOptions property
 * onto the JobOptions property of the same name by reflection. It then resolves a validation
 * profile, builds the category list with checked flags from the options' validate dataset, and
 * sets the PDF-binaries flag from a regional configuration. ToAutomationModel does the same
 * name-matched copy for automation options and reads three boolean flags from the options'
 * property bag. The profile service is called through its delegate on each use, while the object
 * generator is created once and kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Reflection;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using log4net;
using VELTATIA.TRS.Job.Logic.Automation;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using Unity;
using ICategory = VELTATIA.TRS.Common.Core.Interface.ValidationEngine.ICategory;

namespace VELTATIA.TRS.API.Core.Business
{
    public class JobQueue
    {
        private IObjectGenerator _objectGenerator;

        [Dependency]
        public System.Func<IProfile> ProfileService { get; set; }

        [Dependency]
        public System.Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        /// <summary>
        /// Creates the generator on first use through the injected delegate and reuses it
        /// afterward; stays null while the delegate is unset.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if ((_objectGenerator == null) && (CreateObjectGenerator != null))
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }
        public async Task<JobOptions> ToModel(IJobOptions jobOptions, IJob job)
        {
            JobOptions model = null;
            if (jobOptions == null)
            {
                return await Task.FromResult(model);
            }

            // GetProperties on an interface type returns only that interface's own properties, not
            // those of interfaces it inherits.
            PropertyInfo[] properties = typeof(IJobOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
            PropertyInfo[] targetProperties = typeof(JobOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);

            model = new JobOptions();
            foreach (PropertyInfo prop in properties)
            {
                // Matching is by name only; a same-named target of an incompatible type makes
                // SetValue throw.
                PropertyInfo prop2 = targetProperties.FirstOrDefault(x => x.Name == prop.Name);
                if (prop2 != null)
                {
                    prop2.SetValue(model, prop.GetValue(jobOptions));
                }
            }

            var profile = default(IProfile);

            // Validation jobs use only the XML profile id; without one, profile stays null and no
            // categories are built.
            if (job.JobType == JobQueueType.Validation)
            {
                if (!string.IsNullOrEmpty(jobOptions.ProfileXmlId))
                {
                    profile = ProfileService().GetXmlProfile(jobOptions.ProfileXmlId, true);
                }
            }
            else if(!string.IsNullOrEmpty(jobOptions.ProfileXmlId) || (!string.IsNullOrEmpty(jobOptions.ProfileId) && jobOptions.ProfileId != "0"))
            {
                // ProfileId must be numeric or Convert throws here. "12" looks up customer profile
                // 12 and uses its region and base profile name; empty or "0" with an XML id goes
                // to the region lookup.
                long profileId = string.IsNullOrEmpty(jobOptions.ProfileId) ? 0 : Convert.ToInt64(jobOptions.ProfileId);
                if (profileId > 0)
                {
                    IProfile customerProfile = ProfileService().GetProfile(profileId);
                    if (customerProfile != null)
                    {
                        profile = ProfileService().GetXmlProfile(customerProfile.Region, customerProfile.BaseProfileName, true);
                    }
                    else
                    {
                        // An unknown customer profile leaves an empty category list, and profile
                        // stays null, so the category loop below is skipped.
                        model.ValidationCategories = new System.Collections.ArrayList();
                    }
                }
                else
                {
                    profile = ProfileService().GetXmlProfile(jobOptions.Region, jobOptions.ProfileXmlId, true);
                }
            }

            // The dataset must be non-null whenever the resolved profile has categories, since
            // Contains is called on it for each one.
            IDictionary validateDataset = jobOptions.ValidateDataset;
            if (profile != null && profile.Categories != null && profile.Categories.Count > 0)
            {
                model.ValidationCategories = new System.Collections.ArrayList();
                foreach (ICategory category in profile.Categories)
                {
                    var modelValidationCategory = new ValidationCategoryModel();
                    // The check uses the category Name, but the model entry is built from its
                    // Title.
                    bool isChecked = validateDataset.Contains(category.Name);
                    model.ValidationCategories.Add(modelValidationCategory.Data2Object(category.Title, isChecked));
                }
            }

            // Set to the XML id even when the profile was found through the customer profile id.
            model.ProfileName = jobOptions.ProfileXmlId;
            try
            {
                // Runs only when both region and DTD version are set; otherwise the flag keeps its
                // default.
                if (!string.IsNullOrEmpty(jobOptions.Region) && !string.IsNullOrEmpty(jobOptions.RegionalDtdVersion))
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case; other text
                    // throws, and the catch below turns that into false.
                    model.IsShowExcludePdfBinaries = Convert.ToBoolean(ObjectGenerator.GetSpecificConfiguration("EAEUProperties", jobOptions.Region, jobOptions.RegionalDtdVersion, false.ToString()));
                }
            }
            catch (Exception)
            {
                model.IsShowExcludePdfBinaries = false;
            }
            return await Task.FromResult(model);
        }

        public async Task<AutoJobOption> ToAutomationModel(IJobOptions jobOptions)
        {
            AutoJobOption model = null;
            if (jobOptions == null)
            {
                return await Task.FromResult(model);
            }

            // The options must actually be AutoXPJobOptions: otherwise the cast gives null and
            // reading its properties below throws.
            AutoXPJobOptions jobOptionModel = jobOptions as AutoXPJobOptions;
            PropertyInfo[] properties = typeof(IAutoXPJobOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
            // DeclaredOnly limits targets to properties declared on AutoJobOption itself, so
            // setters it inherits are never filled.
            PropertyInfo[] targetProperties = typeof(AutoJobOption).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.DeclaredOnly);

            model = new AutoJobOption();
            foreach (PropertyInfo prop in properties)
            {
                PropertyInfo prop2 = targetProperties.FirstOrDefault(x => x.Name == prop.Name);
                if (prop2 != null)
                {
                    prop2.SetValue(model, prop.GetValue(jobOptionModel));
                }
            }

            // The casts need each of the three property-bag entries to hold a boolean; a missing
            // or non-boolean entry throws.
            model.DoCompile = (bool)jobOptions.Property.GetValue(AutomationJobProperty.Compile.ToString());
            model.DoCreatePublication = (bool)jobOptions.Property.GetValue(AutomationJobProperty.CreatePublication.ToString());
            model.DoPublish = (bool)jobOptions.Property.GetValue(AutomationJobProperty.Publish.ToString());
            
            return await Task.FromResult(model);
        }
    }
}
