/*
 * Loads string tables from two .resx files in the plugin folder into hashtables and builds
 * messages from them. The validation table is filled by InitializeService, which the container
 * runs after injecting PluginLocation, or later on demand by Resources. The PDF validation table
 * is filled on demand by PdfValResources. GetString picks a table, swaps each argument for the
 * resource with that key when there is one, and formats the message. ClearResource drops both
 * tables so the next access loads them again.
 */
using System;
using System.Resources;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using System.Reflection;
using Unity;
using Unity;
using log4net;
using VELTATIA.TRS.Common.Utility.Helper;
using System.IO;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PluginResourceService : IPluginResourceService
    {
        [Dependency("PluginLocationProperty")]
		public string PluginLocation { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Null means not loaded yet. After a load attempt the table is non-null even if the file
		/// was missing or unreadable, so loading is not tried again until ClearResource.
		/// </summary>
		private Hashtable resources = null;
		private Hashtable pdfValResources = null;

		public PluginResourceService()
		{
		}

		public virtual Hashtable Resources
		{
			get
			{
				if (resources == null)
				{
					InitializeService();
				}

				return resources;
			}
		}

		public virtual Hashtable PdfValResources
		{
			get
			{
				if (pdfValResources == null)
				{
					try
					{
						// The table is created before reading, so a failed read leaves an empty,
						// non-null table and later calls return it without reloading.
						pdfValResources = new Hashtable();

						string resPath = string.Format("{0}\\PdfValidationResource.resx", PluginLocation); 

						if (!File.Exists(resPath))
                        {
							Log.Info(string.Format("Cannot found pdf validation resource file {0}", resPath));
						}

						using (ResXResourceReader resourceReader = new ResXResourceReader(resPath))
						{
							foreach (DictionaryEntry de in resourceReader)
							{
								pdfValResources[de.Key] = de.Value;
							}
						}
					}
					catch (Exception error)
					{
						Log.Error("InitializeService", error);
					}
				}

				return pdfValResources;
			}
		}

		[InjectionMethod]
		public void InitializeService()
		{
			if (resources == null)
			{
				try
				{
					// Created before the existence check, so a missing file leaves an empty table
					// and the null guard above stops further attempts.
					resources = new Hashtable();
                  
                    // The file name is joined with a backslash, so PluginLocation is expected
                    // without a trailing separator.
                    string resPath = string.Format("{0}\\ValidationResource.resx", PluginLocation); 

					if (!File.Exists(resPath))
					{
						Log.Info(string.Format("Cannot found validation resource file {0}", resPath));
						return;
					}

					using (ResXResourceReader resourceReader = new ResXResourceReader(resPath))
					{
						foreach (DictionaryEntry de in resourceReader)
						{
							resources[de.Key] = de.Value;
						}
					}
				}
				catch (Exception error)
				{
					Log.Error("InitializeService", error);
				}
			}
		}

		public bool HasResource(string resourceID)
		{
			// Reads the field rather than Resources, so this returns false until InitializeService
			// has run. Null or empty IDs are rejected before the lookup.
			if (!StringHelper.IsNullOrEmpty(resourceID, true) && resources != null && resources.ContainsKey(resourceID))
				return true;

			return false;
		}

		public string GetString(string resourceID)
		{
			// The Hashtable indexer returns null for a missing key, so an unknown ID gives null
			// here too.
			if (resources != null && resources[resourceID] != null)
			{
				return resources[resourceID].ToString();
			}

			return null;
		}

		/// <summary>
		/// isPdfValidation picks the table. The template and all arguments come from that same
		/// table, and null is returned when the ID is absent or its value is null.
		/// </summary>
		public string GetString(string resourceID, bool isPdfValidation, params object[] args)
		{
			if (!isPdfValidation && resources != null && resources.ContainsKey(resourceID) && resources[resourceID] != null)
			{
				ArrayList objects = new ArrayList();

				foreach (object param in args)
				{
					if (param == null)
						objects.Add(null);
					else
					{
						string paramStr = param.ToString();

						// An argument that names a resource is replaced by that resource's text.
						// For example, args "Lbl" and 5 become the text stored under "Lbl" and "5"
						// (unless a resource is keyed "5").
						string resource = resources[paramStr] != null ? resources[paramStr].ToString() : paramStr;

						objects.Add(resource);
					}	
				}

				try
				{
					// If the template has more placeholders than arguments or malformed braces,
					// String.Format throws and the unformatted template is returned instead.
					return String.Format(resources[resourceID].ToString(), objects.ToArray());
				}
				catch
				{
					return resources[resourceID].ToString();
				}
			}
			else if (isPdfValidation && PdfValResources != null && pdfValResources.ContainsKey(resourceID) && pdfValResources[resourceID] != null)
			{
				// This branch goes through the PdfValResources property, which loads the PDF table
				// on first use. Later checks can then read the field directly.
				ArrayList objects = new ArrayList();

				foreach (object param in args)
				{
					if (param == null)
						objects.Add(null);
					else
					{
						string paramStr = param.ToString();

						string resource = pdfValResources[paramStr] != null ? pdfValResources[paramStr].ToString() : paramStr;

						objects.Add(resource);
					}
				}

				try
				{
					return String.Format(pdfValResources[resourceID].ToString(), objects.ToArray());
				}
				catch
				{
					return pdfValResources[resourceID].ToString();
				}
			}

			return null;
		}

		/// <summary>
		/// Both fields are set to null so that the next access reloads from disk.
		/// </summary>
		public void ClearResource()
		{
			resources?.Clear();
			resources = null;
			pdfValResources = null;
		}
	}
}
