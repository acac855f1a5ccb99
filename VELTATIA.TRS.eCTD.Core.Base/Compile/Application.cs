/*
 * Adapts an eCTD application for compilation. It builds a permission for the configured user, and
 * it wraps each submission of Handle in a compile submission made by a factory that Unity injects.
 * That factory property must be injected before Submissions is read.
 */
using Unity;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Compile.IConfigurationSettings;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    public class Application : ApplicationBase
    {
        /// <summary>
        /// Factory that takes this application and one source submission. It may return null, and
        /// such submissions are left out of Submissions.
        /// </summary>
        [Dependency]
        public System.Func<IApplicationBase, ISubmission, Agent.Interface.Compile.ICompileSubmission> CreateCompileSubmissionWith2Params { get; set; }

        /// <summary>
        /// Set only by the two-argument constructor; the injection constructor leaves it null.
        /// </summary>
        protected readonly IConfigurationSettings _settings = null;

        [InjectionConstructor]
        public Application() { }

        public Application(IConfigurationSettings settings, IEctdApplication application)
          : base(application, application.Name, settings)
        {
            _settings = settings;
            _application = application;
        }

        #region Application Members

        public override IPermission Permission
        {
            // A new Permission is built on each read, from Handle and the configured user.
            get { return new Permission(Handle,_settings.User); }
        }

        public override ISubmissionBase[] Submissions
        {
            get
            {
                ArrayList submissions = new ArrayList();
                // With no application, the result is an empty array.
                if (_application != null)
                {
                    foreach (ISubmission submission in Handle.Submissions)
                    {
                        Agent.Interface.Compile.ICompileSubmission sub = CreateCompileSubmissionWith2Params(this, submission);
                        if (sub != null)
                        {
                            submissions.Add(sub);
                        }
                    }
                }
                // Passing the element type to ToArray yields a typed ISubmissionBase array rather
                // than object[].
                return (ISubmissionBase[])submissions.ToArray(typeof(ISubmissionBase));
            }
        }
        #endregion
    }
}
