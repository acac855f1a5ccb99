/*
 * Keeps a property set, inherited from DefaultProperties, in a properties.xml file in a
 * per-session config folder. Init runs after LoginService is injected. It takes the folder from
 * the session folder, or from the session root plus the service name when the session folder is
 * empty, then loads the file. Loading first writes a file with the current values if none exists.
 * SaveProperties and UnloadService write the values back. File reads and writes both go through
 * TryWithRetry, which repeats on IOException with limits that app settings can override.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Security.Interface;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace VELTATIA.TRS.Common.Core.Logic
{
	public class PropertyFileLoadException : System.Exception
	{
		public PropertyFileLoadException() : base("couldn't load global property file")
		{}
	}

	public class PropertyService : DefaultProperties, IPropertyService
	{
		/// <summary>
		/// Appended directly to _configDirectory, which Init makes end with a separator.
		/// </summary>
		public readonly string propertyFileName = "properties.xml";
		readonly string propertyFileVersion = "1.0";
		readonly string propertyXmlRootNodeName = "Properties";

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private string _configDirectory = null;

		public string ConfigDirectory => _configDirectory;

		private string _name = null;

		[Dependency]
		public Func<ILoginService> LoginService { get; set; }

		/// <summary>
		/// A non-empty name makes Init use a folder of that name instead of the session's own
		/// folder.
		/// </summary>
		public PropertyService(string name)
		{
			_name = name;			
		}

		[InjectionConstructor]
		public PropertyService()
		{
		}

		[InjectionMethod]
		public void Init()
		{
			try
			{
				_configDirectory = LoginService().SessionFolder;

				if (!string.IsNullOrEmpty(_configDirectory))
				{
					// If the session folder already ends with a separator, it is used as is and
					// _name is ignored.
					if (!_configDirectory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					{
						if (!string.IsNullOrEmpty(_name))
						{
							// Replaces the last path segment with _name. For example, "C:\s\abc"
							// has its last backslash at index 4, so Substring(0, 5) gives "C:\s\"
							// and the result is "C:\s\X\" for the name "X".
							int position = _configDirectory.LastIndexOfAny(new[] { '\\', '/' });
							_configDirectory = _configDirectory.Substring(0, position + 1);

							_configDirectory = _configDirectory + _name + System.IO.Path.DirectorySeparatorChar;
						}
						else
						{
							_configDirectory = _configDirectory + System.IO.Path.DirectorySeparatorChar;
						}
					}

					LoadProperties();
				}
				else
				{
					//used for login
					if (!string.IsNullOrEmpty(_name))
					{
						// With no session folder, properties are only loaded for a named service,
						// from a subfolder of the session root. Otherwise _configDirectory stays
						// empty and nothing is loaded.
						_configDirectory = LoginService().SessionRootFolder;
						_configDirectory = _configDirectory + System.IO.Path.DirectorySeparatorChar + _name + System.IO.Path.DirectorySeparatorChar;

						LoadProperties();
					}
				}
			}
			catch (PropertyFileLoadException)
			{
				// Only PropertyFileLoadException is caught here. Other exceptions, for example
				// from LoginService, reach the caller.
				if (Log.IsErrorEnabled) Log.Error("Cannot load property file.");
			}
		}

		void LoadProperties()
		{
			LoadPropertiesFromStream(_configDirectory + propertyFileName);
		}

		public void SaveProperties()
		{
			WritePropertiesToFile(_configDirectory + propertyFileName);
		}

		/// <summary>
		/// Returns false after logging if any attempt fails, including a version mismatch, and true
		/// once values have been applied.
		/// </summary>
		public bool LoadPropertiesFromStream(string filename)
		{
			try
			{
				TryWithRetry(() =>
				{
					// A missing file is first written from the current values so that the read
					// below finds a file.
					if (!File.Exists(filename))
					{
						SaveProperties();
					}

					using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(file);

						// A file whose root lacks this exact fileversion is rejected. The
						// InvalidOperationException is not an IOException, so it is not retried.
						if (doc.DocumentElement.Attributes["fileversion"].InnerText != propertyFileVersion)
						{
							throw new System.InvalidOperationException("File version mismatch.");
						}

						// Values are read from a child element named Properties under the root,
						// which has to match what ToXmlElement writes in WritePropertiesToFile.
						SetValueFromXmlElement(doc.DocumentElement["Properties"]);
					}
				});
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled) Log.Error("Exception while load properties from stream : " + e.ToString() + ".");
				return false;
			}
			return true;
		}

		private void WritePropertiesToFile(string fileName)
		{
			try
			{
				TryWithRetry(() =>
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml("<?xml version=\"1.0\"?><" + propertyXmlRootNodeName + " fileversion=\"" + propertyFileVersion + "\" />");
					doc.DocumentElement.AppendChild(ToXmlElement(doc));

					// FileMode.Create truncates any existing file. FileShare.None keeps other
					// readers out while saving, and the IOException this can cause in them is
					// retried.
					using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						doc.Save(file);
					}
				});
			}
			catch (Exception e)
			{
				// Failures are only logged, so callers of SaveProperties get no signal that the
				// save failed.
				if (Log.IsErrorEnabled) Log.Error("Exception while save properties from stream : " + e.ToString() + ".");
			}
		}

		#region IService Implementation

		/// <summary>
		/// Subscriptions are accepted and discarded, so these events never notify anyone.
		/// </summary>
		event EventHandler IService.Initialize
		{
			add { }
			remove { }
		}

		event EventHandler IService.Unload
		{
			add { }
			remove { }
		}

		public void Dispose()
		{
		}

		public void InitializeService()
		{

		}

		public void UnloadService()
		{
			SaveProperties();
		}

		#endregion

		/// <summary>
		/// An app setting "SavePropertiesRetries" such as "10;200" overrides the limits: 10
		/// attempts with 200 ms sleeps between them. With the defaults, the action runs up to 5
		/// times with 4 sleeps.
		/// </summary>
		public void TryWithRetry(Action action, int maxRetries = 5, int delayMilliseconds = 200)
		{
			int retryCount = 0;

			string confRetries = ConfigurationManager.AppSettings["SavePropertiesRetries"];
			
			// 10;200 -> maxRetries;delayMilliseconds
			if (!string.IsNullOrEmpty(confRetries))
			{
				string[] values = confRetries.Split(new char[] { ';' });

				if (values.Count() == 2)
				{
					// int.TryParse sets the out value to 0 when parsing fails. A bad count then
					// makes the first IOException rethrow, and a bad delay means no sleep.
					int.TryParse(values[0], out maxRetries);
					int.TryParse(values[1], out delayMilliseconds);
				}
			}

			while (true)
			{
				try
				{
					action();
					
					return;
				}
				catch (IOException)
				{					
					// Only IOException is retried. Any other exception leaves the loop at once.
					retryCount++;

					if (retryCount >= maxRetries)
						throw;

					Thread.Sleep(delayMilliseconds);
				}
			}
		}
	}
}
