/*
 * Loads string resources embedded in resource assemblies into one shared Hashtable and looks up
 * and formats localized text from it. Unity builds the service and calls InitializeService. That
 * step runs LoadLanguageResources, which replaces the table and fills it through Load. Load scans
 * resource assemblies already loaded in the AppDomain plus any "*.Resource.dll" files in the base
 * directory. The GetString overloads and HasResource then read that table, each handling a missing
 * key in its own way.
 */
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win;
using VELTATIA.TRS.Common.Win.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using KeyValuePair = System.Collections.Generic.KeyValuePair<string, string>;
using System.Diagnostics;

using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.API.Core.Services
{
    public class ApiResourcesService : AbstractService, IResourceService
    {
        /// <summary>
        /// Logger named after this class; used to record satellite-assembly and resource-stream
        /// failures during Load.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors and Destructors

        public ApiResourcesService()
        {
         
        }

        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }


        /// <summary>
        /// Null until the first LoadLanguageResources call. A reload replaces it with a new table
        /// rather than clearing it in place.
        /// </summary>
        private Hashtable resources;

        public virtual Hashtable Resources => resources;

        #endregion
        /// <summary>
        /// Casts the injected application to the concrete TrsApplication to read its Name. If the
        /// Name were "Trs", the key would be "Trs.UILanguage".
        /// </summary>
        public string UILanguageProperty => $"{((VELTATIA.TRS.Common.Package.Logic.TrsApplication)GetTrsApplication.Value).Name}.UILanguage";

        /// <summary>
        /// Unity calls this after construction, so the table is filled before the container hands
        /// the service out. The base initialization runs before the load.
        /// </summary>
        [InjectionMethod]
        public override void InitializeService()
        {
             Trace.WriteLine($"Resource Service : InitializeService");
            base.InitializeService();
            LoadLanguageResources();
        }

        /// <summary>
        /// Falls back to the ID itself when the table is not loaded or the key is absent, so
        /// callers always get a displayable string.
        /// </summary>
        public string GetString(string resourceID)
        {
            if (resources != null && resources[resourceID] != null)
            {
                return resources[resourceID].ToString();
            }
            else
            {
                return resourceID;
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, a missing key throws ResourceNotFoundException. Each
        /// argument's text is also looked up as a key and replaced by its translation when one
        /// exists.
        /// </summary>
        public string GetString(string resourceID, params object[] args)
        {
            string translatedString = null;

            if (resources != null && resources.ContainsKey(resourceID) && resources[resourceID] != null)
            {
                var objList = new ArrayList();

                foreach (var o in args)
                {
                    if (o == null)
                        objList.Add(null);
                    else if (o is string[] oArr)
                    {
                        // A string[] argument is flattened, so each element becomes its own format
                        // argument. For example, args (new string[]{"Ok","X"}, "Y") yields three
                        // values: the translation of "Ok", then "X", then "Y".
                        foreach (string tmpOStr in oArr)
                        {
                            var tmpO = tmpOStr.ToString();
                            objList.Add((resources[tmpO] != null ? resources[tmpO].ToString() : tmpO));
                        }
                    }
                    else
                    {
                        var tmpO = o.ToString();
                        objList.Add((resources[tmpO] != null ? resources[tmpO].ToString() : tmpO));
                    }
                }

                // If the template and arguments do not match, string.Format throws and the raw
                // template is returned instead. For example, "{0} of {1}" with one argument comes
                // back unformatted as "{0} of {1}".
                try
                {
                    translatedString = string.Format(resources[resourceID].ToString(), objList.ToArray());
                }
                catch
                {
                    translatedString = resources[resourceID].ToString();
                }
            }
            else
            {
                throw new ResourceNotFoundException($"String ID: {resourceID}");
            }
            return translatedString;
        }

        /// <summary>
        /// Same translate-then-format logic against a caller-supplied table. A missing key returns
        /// null instead of throwing, and string[] arguments are not flattened.
        /// </summary>
        public string GetString(Hashtable resource, string resourceID, params object[] args)
        {
            string translatedString = null;

            if (resource != null && resource.ContainsKey(resourceID) && resource[resourceID] != null)
            {
                var objList = new ArrayList();

                foreach (var o in args)
                {
                    if (o == null)
                        objList.Add(null);
                    else
                    {
                        var tmpO = o.ToString();
                        objList.Add((resource[tmpO] != null ? resource[tmpO].ToString() : tmpO));
                    }
                }

                try
                {
                    translatedString = string.Format(resource[resourceID].ToString(), objList.ToArray());
                }
                catch
                {
                    translatedString = resource[resourceID].ToString();
                }
            }
            else
            {
                return null;
            }
            return translatedString;
        }

        /// <summary>
        /// Reloads when the UI-language property reports a change. The reload goes through
        /// LoadLanguageResources, which calls Load(null) and so loads the default-language set.
        /// </summary>
        private void ChangeProperty(object sender, IPropertyEventArgs e)
        {
            if (e.Key == UILanguageProperty && e.OldValue != e.NewValue)
            {
                LoadLanguageResources();
            }
        }

        /// <summary>
        /// Returns true for a present key even when its stored value is null, whereas GetString
        /// treats a null value as missing.
        /// </summary>
        public bool HasResource(string resourceID)
        {
            if (!StringHelper.IsNullOrEmpty(resourceID, true) &&  resources != null && resources.ContainsKey(resourceID))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Entries are merged into the current table, so the table must already exist. Keys read
        /// later overwrite earlier ones with the same name.
        /// </summary>
        public void Load(string language)
        {
            // Load from All Loaded Assemblies
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(asm => asm.FullName.IndexOf(".Resource") > 0).ToList();
            // Locations of already loaded assemblies are compared case-insensitively with the file
            // paths below, so no DLL is loaded twice.
            var loadedPaths = loadedAssemblies.Select(a => a.Location).ToArray();

            // Load from DLL File
            System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.Resource.dll")
                .ToList()
                .Where(r => !loadedPaths.Contains(r, StringComparer.InvariantCultureIgnoreCase))
                .ToList()
                .ForEach(path =>
                {
                    loadedAssemblies.Add(AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(path)));
                });

            foreach (Assembly asm in loadedAssemblies)
            {
                // Load to dict
                foreach (CustomResourceAttribute resource in asm.GetCustomAttributes(typeof(CustomResourceAttribute), false))
                {
                    string resourceSuffix;
                    Assembly sourceAssembly;

                    // A null, empty or "default" language reads neutral resources from the
                    // assembly itself. For example, CustomResource "Strings" gives suffix
                    // "Strings.resources", while language "de" gives "Strings.de.resources" read
                    // from the satellite assembly.
                    if (language == null || language == "" || language == "default")
                    {
                        resourceSuffix = resource.CustomResource + ".resources";
                        sourceAssembly = asm;
                    }
                    else
                    {
                        resourceSuffix = resource.CustomResource + "." + language + ".resources";
                        try
                        {
                            sourceAssembly = asm.GetSatelliteAssembly(new CultureInfo(language));
                        }
                        catch (Exception ex)
                        {
                            // When the satellite assembly for this culture cannot be obtained, the
                            // error is logged and only this attribute is skipped.
                            Log.Error(ex);
                            continue;
                        }
                    }

                    foreach (string res in sourceAssembly.GetManifestResourceNames())
                    {
                        if (res.FastEndsWith(resourceSuffix, true))
                        {
                            var reader = new ResourceReader(sourceAssembly.GetManifestResourceStream(res));

                            try
                            {
                                foreach (DictionaryEntry d in reader)
                                {
                                    resources[d.Key] = d.Value;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Load resource '{res}' failed.", ex);
                            }
                            reader.Close();
                        }
                    }
                }
            }
        }

        private void LoadLanguageResources()
        {
            // A fresh table drops keys from a previous load before refilling.
            resources = new Hashtable();
            Load(null);
        }
    }
}
