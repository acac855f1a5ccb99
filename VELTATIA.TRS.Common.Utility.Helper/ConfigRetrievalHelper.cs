using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Xml;
using log4net;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	/// <summary>
	/// a method to retrieve config values
	/// </summary>
	public class ConfigRetrievalHelper
	{
		private static ILog _log = LogManager.GetLogger(typeof (ConfigRetrievalHelper));
		public const string DoNotUseTablePerformanceEnhancement = "DoNotUseTablePerformanceEnhancement";

		/// <summary>
		/// this function checks whether an entry exists in the AppSettings section of the web.config file.
		/// </summary>
		/// <param name="config">The key to check for.</param>
		/// <returns>true if the key exists in web.config.</returns>
		public bool HasConfig(string config)
		{
			// A key that is present with an empty value still counts as existing.
			return ConfigurationManager.AppSettings[config] != null;
		}

		/// <summary>
		/// this function loads up an entry from the AppSettings section of the web.config file.
		/// </summary>
		/// <param name="config">Key to search for.</param>
		/// <param name="trueOnNullOrErr">Return value if the entry is missing or of incorrect format.</param>
		/// <returns>True\false</returns>
		public bool GetBooleanConfig(string config, bool trueOnNullOrErr = false)
		{
			var strConfig = ConfigurationManager.AppSettings[config];
			// Both a missing key and an empty value fall back to the default.
			if(StringHelper.IsNullOrEmpty(strConfig,false))
				return trueOnNullOrErr;
			try
			{
				// Convert.ToBoolean accepts only "True" or "False" in any letter case, so "1" or
				// "yes" falls back to the default.
				return Convert.ToBoolean(strConfig);
			}
			catch
			{
				_log.Debug("Config entry is of incorrect format");
				return trueOnNullOrErr;
			}
		}

		/// <summary>
		/// this function loads up the value of the entry in the AppSettings section of the web.config file.
		/// </summary>
		/// <remarks>warning: no NullOrEmpty checks</remarks>
		/// <param name="config">The config key to search for.</param>		
		/// <returns>string config</returns>
		public string GetStringConfig(string config)
		{
			return ConfigurationManager.AppSettings[config];
		}

		/// <summary>
		/// this function loads up the value of the entry in the AppSettings section of the web.config file.
		/// </summary>
		/// <returns>object</returns>
		public object GetConfig(string config)
		{
			return ConfigurationManager.AppSettings[config];
		}

		/// <summary>
		/// this function loads up the value of the entry in the AppSettings section of the web.config file.
		/// </summary>
		/// <param name="config">The config key to search for.</param>
		/// <param name="isEmptyOrError">ByRef value that determines whether config was empty or wrong</param>
		/// <returns>whole number</returns>
		public long GetWholeNumberConfig(string config, out bool isEmptyOrError)
		{
			string strConfig = ConfigurationManager.AppSettings[config];
			if(StringHelper.IsNullOrEmpty(strConfig,false))
			{
				isEmptyOrError = true;
				// -1 is also returned on failure; check isEmptyOrError, because -1 can be a real
				// configured value.
				return -1;
			}
			try
			{
				// The flag is set before the conversion so that the out parameter is assigned on
				// every path.
				isEmptyOrError = false;
				return Convert.ToInt64(strConfig);
			}
			catch
			{
				_log.Debug("Config entry is of incorrect format");
				isEmptyOrError = true;
				return -1;
			}
		}

		/// <summary>
		/// This function gets a configuration from the AppSettings section of the web.config file;
		/// the return value is the double value of the entry.
		/// </summary>
		/// <remarks>Returns -1 if there was no entry, or the entry was incorrect.</remarks>
		public double GetDoubleConfig(string config, out bool isEmptyOrError)
		{			
			string strConfig = ConfigurationManager.AppSettings[config];
			if(StringHelper.IsNullOrEmpty(strConfig,false))
			{
				isEmptyOrError = true;
				return -1;
			}
			try
			{
				isEmptyOrError = false;
				// Accepts both "1.5" and "1,5" through the ConvertHelper fallback.
				return new ConvertHelper().ToDouble( strConfig );
			}
			catch
			{
				_log.Debug("Config entry is of incorrect format");
				isEmptyOrError = true;
				return -1;
			}
		}

		/// <summary>
		/// this function loads up the entries of a specific section of the web.config file.
		/// </summary>
		public System.Collections.Specialized.NameValueCollection GetConfigCollection(string sectionName)
		{
			// A null, empty or whitespace section name is rejected before any lookup.
			if(StringHelper.IsNullOrEmpty(sectionName, true))
				throw new ArgumentNullException();

			return (System.Collections.Specialized.NameValueCollection)ConfigurationManager.GetSection(sectionName);
		}		

		/// <summary>
		/// This function loads the config file specified for the site. Will load and cache from a remote location.
		/// </summary>
		public string GetConfigFile(string propertiesDirectory)
		{
			// When the application runs from the local file system, its own configuration file
			// path is returned unchanged.
			string mappedPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
			var uri = new Uri(AppDomain.CurrentDomain.BaseDirectory);
			// When the base directory is not a file URI, the configuration file is downloaded from
			// the same base location and saved as XML into propertiesDirectory. The local copy's
			// path is returned.
			if(!uri.IsFile)
			{
				mappedPath = Path.Combine(propertiesDirectory, Path.GetFileName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath));			
				var url = new Uri(uri, Path.GetFileName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath));

				var request = (HttpWebRequest)WebRequest.Create(url);
				request.KeepAlive = false;
				request.Credentials = CredentialCache.DefaultCredentials;			
				var proxy = WebRequest.DefaultWebProxy;
				proxy.Credentials = CredentialCache.DefaultCredentials; 
				request.Proxy = proxy; 
				var response = (HttpWebResponse)request.GetResponse();										
			
				Stream stream = response.GetResponseStream();

				XmlDocument doc = new XmlDocument();
				// Setting the resolver to null stops the downloaded XML from fetching external
				// DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(stream);
				doc.Save(mappedPath);

				response.Close();
				stream.Close();
			}

			return mappedPath;
		}
	}
}
