/*
 * Extends the shared base configuration settings with the PDF-validation interface and adds a list
 * of file paths read from the job's options. The parameterless constructor passes nothing to the
 * base, while the other forwards the context and job.
 */
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.PdfValidation;
using VELTATIA.TRS.Job.Interface;
using IJob = VELTATIA.TRS.Job.Interface.IJob;
using log4net;

namespace VELTATIA.TRS.eCTD.Core.Base.PdfValidation
{
    public class ConfigurationSettings : Base.ConfigurationSettings, VELTATIA.TRS.eCTD.Core.Interface.PdfValidation.IConfigurationSettings
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ConfigurationSettings()
        {
        }

        public ConfigurationSettings(IContext context, IJob job) : base(context, job)
        {
        }

        public System.Collections.Generic.List<string> FilePaths
        {
            get
            {
                // ToList builds a new list on every read, so changing the returned list does not
                // alter the job's options.
                return Job.Options.FilePaths.ToList();
            }
        }
    }
}
