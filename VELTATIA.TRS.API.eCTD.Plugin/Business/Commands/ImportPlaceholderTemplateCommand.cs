using VELTATIA.TRS.API.eCTD.Plugin.Models;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command class of new feature: "ImportPlaceholder".
    /// </summary>
    public class ImportPlaceholderTemplateCommand : BaseCommand
    {
        private static readonly log4net.ILog Log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Gets or sets the application factory function.
        /// Obtaining Application business object.
        /// It is an injection item of Unity.
        /// </summary>
        /// <value>The application business object.</value>
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        /// <summary>
        /// Import placeholder template business object.
        /// </summary>
        [Dependency]
        public Lazy<ImportPlaceholderTemplate> GetImportPlaceholderTemplate { get; set; }

        /// <summary>
        /// eCTD business object.
        /// </summary>
        [Dependency]
        public Lazy<EctdFrameworkCommon> GetEctdFrameworkCommonFunc { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Service has privilege.
        /// </summary>
        /// <returns>The privilege.</returns>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // Parameters hold the application key and the submission key. A missing or
                // non-numeric value throws and is caught below, giving false.
                long appKey = long.Parse(Parameters[0]);
                long subKey = long.Parse(Parameters[1]);

                var application = await GetApplication.Value.GetApplication(appKey, true);

                // The collection is cast with as. If it is another type, the resulting null
                // reference throws and is caught, giving false.
                var submission = (application.Submissions as Common.Core.Logic.SubmissionCollection).GetSubmission(subKey);
                if (submission == null)
                {
                    return await Task.FromResult(false);
                }

                bool result = false;
                // The region configuration must pass DTD validation before the template-specific
                // check is consulted.
                if (!GetEctdFrameworkCommonFunc.Value.IsValidDTD(submission.RegionConfiguration))
                {
                    result= false;
                }
                else
                {
                   result = GetImportPlaceholderTemplate.Value.IsEnabledImportPlaceholderTemplateCommand(application,submission.Name);
                }
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user per Import Placeholder Template.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Service running.
        /// </summary>
        /// <returns>Running result.</returns>
        public override Task<bool> Run()
        {
            // Run reports false. The import itself goes through
            // RunImportPlaceholderTemplateCommand.
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        /// <summary>
        /// Dispose all references in this instance.
        /// </summary>
        public override void Dispose()
        {
            // The application object is disposed only if it was already created, so disposal never
            // builds it just to dispose it.
            if (GetApplication.IsValueCreated)
            {
                GetApplication.Value.Dispose();
            }
            GetApplication = null;
            GetEctdFrameworkCommonFunc=null;
            GetImportPlaceholderTemplate=null;
            base.Dispose();
        }

        /// <summary>
        /// Gets Import Placeholder Template command name.
        /// </summary>
        public override string Name { get; } = "ImportPlaceholderTemplateCommandService";

        /// <summary>
        /// Execute Import Placeholder Template command.
        /// </summary>
        ///  <param name="applicationKey">Application identifier.</param>
        /// <param name="info">Submission placeholder information.</param>
        /// <param name="dictMessage">Command's extra data.</param>
        /// <returns>ImportPlaceholderTemplateResult=The result of import placeholder template command.</returns>
        public async Task<ImportPlaceholderTemplateResult> RunImportPlaceholderTemplateCommand(long applicationKey, SubmissionPlaceholder info, Dictionary<string, string> dictMessage)
        {
            // Passes straight through to the business object. Exceptions are not caught here,
            // unlike in HasPrivilege.
            return await GetImportPlaceholderTemplate.Value.ImportPlaceholderTemplateCommand(applicationKey, info, dictMessage);
        }
    }
}
