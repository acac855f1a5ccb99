/*
 * Starts companion automation programs and talks to them. Activation or command-line text is split
 * into '&'-separated arguments. A named-pipe WCF channel sends one argument to an IAutomation
 * service on the local machine. A configured executable or URL is launched with the caller's
 * argument plus a Base64 login token. The pipe URLs are built from the upper-cased local host
 * name, so client and service must share a machine. ProcessStart reads the logged-in user through
 * ServiceHelper, so GetServiceHelper must be injected before ProcessStart is called.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text;
using System.Web;

namespace VELTATIA.TRS.Common.Core.Utility
{
    public class AutomationHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public String eCTDXPressServiceUrl => String.Format("net.pipe://{0}/ectdautomation", System.Net.Dns.GetHostName().ToUpper());
        public String PublisherServiceUrl => String.Format("net.pipe://{0}/pubautomation", System.Net.Dns.GetHostName().ToUpper());

        private IServiceHelper _serviceHelper = null;
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Created on first read and kept afterwards; while GetServiceHelper is unset, or returns
        /// null, this stays null and later reads try again.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if ((_serviceHelper == null) && (GetServiceHelper != null))
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Only the first real argument is examined: index 1 of the command line, after the
        /// executable path, or the URL-decoded first activation data entry when network-deployed
        /// with activation arguments. When that text is empty, argsFromMain is returned unchanged.
        /// </summary>
        public String[] GetCommandLineArgsFromQueryString(String[] argsFromMain)
        {
            String arguments = string.Empty;

            if (!System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed || AppDomain.CurrentDomain.SetupInformation.ActivationArguments == null)
            {
                String[] args = Environment.GetCommandLineArgs();
                //If you are running the program from Visual Studio and need to pass arguments, they can be found in Project > Properties > Debug > Command Line Arguments
                if (args.Length > 1)
                {
                    arguments = args[1];
                }
            }
            else
            {
                String[] args = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;
                if (args != null && args.Length > 0) arguments = HttpUtility.UrlDecode(args[0]);
            }


            if (!String.IsNullOrEmpty(arguments))
            {
                // The leading '?' is dropped so that '?a=1&b=2' gives {"a=1", "b=2"} and not
                // "?a=1" as the first element.
                String[] commandLine =
                    arguments.StartsWith("?") ? arguments.Substring(1).Split(new char[] { '&' }) : arguments.Split(new char[] { '&' });
                return commandLine;
            }
            else
                return argsFromMain;

        }

        /// <summary>
        /// Sends a WS-Discovery probe over UDP for IAutomation endpoints whose scope starts with
        /// the eCTDXPress pipe URL. Returns the first responder's address, or null when none
        /// answers. The other enum value adds no scope to the criteria.
        /// </summary>
        private EndpointAddress FindAutomationService(AutomationType type)
        {
            FindCriteria f = new FindCriteria(typeof(IAutomation))
            {
                ScopeMatchBy = FindCriteria.ScopeMatchByPrefix
            };
            switch (type)
            {
                case AutomationType.eCTDXPress:
                    f.Scopes.Add(new Uri(eCTDXPressServiceUrl));
                    break;
            };

            DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
            FindResponse findResponse = discoveryClient.Find(f);
            if (findResponse.Endpoints.Count > 0)
            {
                return findResponse.Endpoints[0].Address;
            }
            else
                return null;
        }

        /// <summary>
        /// Builds a channel for the chosen type and calls Invoke with the argument wrapped in a
        /// one-element array. Returns false after logging the message at debug level when anything
        /// throws, and true otherwise. The proxy is aborted on failure and closed in finally.
        /// </summary>
        public bool RunAutomation(AutomationType automationType, String argument)
        {
            IAutomation proxy = null;
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            ChannelFactory<IAutomation> cf = null;

            try
            {
                switch (automationType)
                {
                    case AutomationType.eCTDXPress:
                        cf = new ChannelFactory<IAutomation>(binding, eCTDXPressServiceUrl);                        
                        break;
                    case AutomationType.Publisher:
                        cf = new ChannelFactory<IAutomation>(binding, PublisherServiceUrl);
                        break;
                }

                if(cf != null)
                    proxy = cf.CreateChannel();

                if (proxy != null)
                    proxy.Invoke(new []{ argument});
                return true;
            }
            catch (Exception ex)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(ex.Message);
                }
                ((IClientChannel)proxy)?.Abort();
                return false;
            }
            finally
            {
                ((IClientChannel)proxy)?.Close();
            }
        }

        public void ProcessStart(string appSettingKey, string argument)
        {
            string path = ConfigurationManager.AppSettings[appSettingKey];
            // The token is built before the path is checked, so ServiceHelper and its LoginService
            // user must be available even when the path later proves empty.
            String token = ServiceHelper.LoginService.User.Name + ":" + ServiceHelper.LoginService.User.Password.DecryptValue + ":" + ServiceHelper.LoginService.Service;

            // Create a new object of type UTF8Encoding
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

            if (String.IsNullOrEmpty(path))
            {
                if(Log.IsErrorEnabled) Log.Error("The application path setting is empty.");
                return;
            }

            Uri executeAppUri;
            if (!Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out executeAppUri))
            {
                if (Log.IsErrorEnabled) Log.Error(appSettingKey + "(" + path + ") is a wrong path to run.");
                return;
            }

            if (!executeAppUri.IsAbsoluteUri)
            {
                // Resolving against the base directory turns a relative setting such as
                // 'tools\app.exe' into a file URI under the running application's folder.
                if (!Uri.TryCreate(new Uri(AppDomain.CurrentDomain.BaseDirectory, UriKind.RelativeOrAbsolute),
                        executeAppUri, out executeAppUri))
                {
                    if (Log.IsErrorEnabled) Log.Error(appSettingKey + "(" + path + ") is a wrong path to run.");
                    return;
                }
            }

            // A non-file URI, such as an http address, is opened with the arguments as a query
            // string. A file URI runs the local executable with the same text as its command line.
            // Either way the token is appended as '&Login=' plus Base64 of the UTF-8
            // 'name:password:service'.
            if (!executeAppUri.IsFile)
            {
                string urlArguments = argument + "&Login=" + Convert.ToBase64String(encoding.GetBytes(token));
                ProcessStartInfo psi = new ProcessStartInfo(executeAppUri.AbsoluteUri + "?" + urlArguments);
                Process.Start(psi);
            }
            else
            {
                string arguments = argument + "&Login=" + Convert.ToBase64String(encoding.GetBytes(token));
                ProcessStartInfo psi = new ProcessStartInfo(executeAppUri.LocalPath, arguments);
                Process.Start(psi);
            }
        }

    }

    /// <summary>
    /// Selects which local automation pipe address RunAutomation uses.
    /// </summary>
    public enum AutomationType
    {
        eCTDXPress,
        Publisher
    }
}
