/*
 * Reads the document-management browse settings and returns them as simple models. Flags and the
 * PDF server route come from the AppSetting dictionary. Volume aliases and disabled volumes come
 * from a property tree whose root ID is stored in a config entry. Custom columns and public
 * filters come from config lists. Each property getter loads on first use and caches the result in
 * a field, and only the two list setters can replace that cache. GetFilters and UpdateFilters
 * share one text format, so a saved filter list reads back as the same entries.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Services
{
    /// <summary>
    /// DMS Configuration  service.
    /// </summary>
    public class DmsConfigurationService : IDisposable
    {
        /// <summary>
        /// Get the node have the list of volume options.
        /// </summary>
        public const string VolumeOptionsPropertyPath = @"BrowseDialogOptions\VolumeOptions\DMS";

        /// <summary>
        /// Get the node from DMS name contain the list all disabled volume of DMS PropertyPath.
        /// </summary>
        public const string DisabledVolumePropertyPath = @"{0}\DisabledVolumes";

        /// <summary>
        /// Get the node from DMS name contain the list all volume alias of DMS PropertyPath.
        /// </summary>
        public const string VolumeAliasPropertyPath = @"{0}\VolumeAlias";

        /// <summary>
        /// Program Option Value.
        /// </summary>
        public const string DmsManagerConfigName = "Dms Manager";

        /// <summary>
        /// Name of register key type string
        /// </summary>
        public const string DmsPropertyValue = "Properties Key";

        /// <summary>
        /// Default value to display in custom column
        /// </summary>
        public const string CustomColumnAllText = "[All]";

        /// <summary>
        /// Custom ColumName
        /// </summary>
        public const string CustomColumConfigName = "DMS.Browser.CustomColumns";

        /// <summary>
        /// Default columns which will appear in Browse Dialog (same as CV4.5):
        /// </summary>
        public const string CommonColumn = "Name,Version,Rendition,Size,Date Modified,Full Path,Initial ID,Title,State,Document Type";

        /// <summary>
        /// Used to log all the messages to the file
        /// </summary>
        private readonly static log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IConfig _configService;
        private readonly IProperty _propertyService;
        private readonly ILoginService _loginService;
        private readonly AppSetting _appSetting;
        /// <summary>
        /// Null means the setting has not been read yet; after the first read it holds true or
        /// false for the life of the instance.
        /// </summary>
        private bool? _showRootShares;
        /// <summary>
        /// Null means not loaded; the getter fills it once, and the setter can reset it to null to
        /// force a reload.
        /// </summary>
        private IList<VolumeAliasModel> _volumeAlias;
        private IList<DisabledVolumeModel> _diabledVolumes;
        /// <summary>
        /// Null means not read yet; an empty string means it was read and no server is configured.
        /// </summary>
        private string _pdftronServer;

        /// <summary>
        /// Only stores the dependencies; no setting or property is read until a member that needs
        /// it is first used.
        /// </summary>
        public DmsConfigurationService(IConfig configService, 
            IProperty propertyService, ILoginService loginService, AppSetting appSetting)
        {
            _configService = configService;
            _propertyService = propertyService;
            _loginService = loginService;
            this._appSetting = appSetting;
        }

        /// <summary>
        /// Gets a value indicating whether show root shares. 
        /// </summary>
        public bool ShowRootShares
        {
            get
            {
                if (!_showRootShares.HasValue)
                {
                    try
                    {
                        // Any exception from reading or converting the value is caught below and
                        // treated as false.
                        var value = _appSetting["ShowRootShares"];

                        // Convert.ToBoolean accepts "true" or "false" in any case; a value such as
                        // "yes" throws FormatException and ends up false through the catch.
                        if (!string.IsNullOrEmpty(value) && Convert.ToBoolean(value))
                        {
                            _showRootShares = true;
                        }
                        else
                        {
                            _showRootShares = false;
                        }
                    }
                    catch
                    {
                        _showRootShares = false;
                    }
                }

                return _showRootShares.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets VolumeAlias
        /// </summary>
        public IEnumerable<VolumeAliasModel> VolumeAlias
        {
            get
            {
                if (_volumeAlias == null)
                {
                    // The empty list is cached before loading, so when the config entry or the
                    // volume options node is absent the result stays empty and the tree is not
                    // searched again.
                    _volumeAlias = new List<VolumeAliasModel>();
                    // The config value holds the numeric ID of the property tree's root; a
                    // non-numeric value makes Convert.ToInt64 throw out of the getter.
                    var config = _configService.GetConfig(DmsManagerConfigName, DmsPropertyValue);
                    if (config != null && config.ID > 0)
                    {
                        var propertyID = Convert.ToInt64(config.StringValue);
                        var property = _propertyService.Open(_loginService.Service, new System.Data.SqlTypes.SqlInt64(propertyID));
                        var tempProperty = property.OpenSubKey(VolumeOptionsPropertyPath);
                        if (tempProperty != null)
                        {
                            // Each subkey name under the volume options node is taken as a driver,
                            // and its aliases are read from "{driver}\VolumeAlias" relative to
                            // that node.
                            foreach (string driver in tempProperty.GetSubKeyNames())
                            {
                                IProperty disabledVolumes = tempProperty.OpenSubKey(string.Format(VolumeAliasPropertyPath, driver));

                                if (disabledVolumes != null)
                                {
                                    foreach (string valueName in disabledVolumes.GetValueNames())
                                    {
                                        try
                                        {
                                            // Each value name is a volume and its value is the
                                            // alias, so a value "Vol1" = "Main" under driver "X"
                                            // yields Driver "X", Volume "Vol1", Alias "Main"; a
                                            // null value gives a null Alias.
                                            _volumeAlias.Add(new VolumeAliasModel() { Driver = driver, Volume = valueName, Alias = disabledVolumes.GetValue(valueName)?.ToString() });
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure on one value is logged and skipped, so the
                                            // other aliases are still loaded.
                                            Log.Error($"get_VolumeAlias with dms: {driver}, valueName: {valueName} throw exception: {ex}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return _volumeAlias;
            }

            set
            {
                // Stores a copy of the given sequence as a list; assigning null clears the cache
                // so the next read reloads from the property tree.
                _volumeAlias = value?.ToList();
            }
        }

        /// <summary>
        /// Gets the configuration for Disabled Volume
        /// </summary>
        public IEnumerable<DisabledVolumeModel> DisabledVolumes
        {
            get
            {
                if (_diabledVolumes == null)
                {
                    // As with VolumeAlias, the empty list is cached first, so a missing config or
                    // node yields an empty result that is not reloaded.
                    _diabledVolumes = new List<DisabledVolumeModel>();
                    var config = _configService.GetConfig(DmsManagerConfigName, DmsPropertyValue);
                    if (config != null && config.ID > 0)
                    {
                        var propertyID = Convert.ToInt64(config.StringValue);
                        var property = _propertyService.Open(_loginService.Service, new System.Data.SqlTypes.SqlInt64(propertyID));
                        var tempProperty = property.OpenSubKey(VolumeOptionsPropertyPath);
                        if (tempProperty != null)
                        {
                            foreach (string driver in tempProperty.GetSubKeyNames())
                            {
                                // Disabled volumes for each driver are read from
                                // "{driver}\DisabledVolumes" relative to the volume options node.
                                IProperty disabledVolumes = tempProperty.OpenSubKey(string.Format(DisabledVolumePropertyPath, driver));

                                if (disabledVolumes != null)
                                {
                                    foreach (string valueName in disabledVolumes.GetValueNames())
                                    {
                                        // Only values that parse as true are added, so a volume
                                        // set to "False" stays enabled; this loop has no catch, so
                                        // a value that is null or not a boolean throws out of the
                                        // getter.
                                        if (Convert.ToBoolean(disabledVolumes.GetValue(valueName).ToString()))
                                        {
                                            _diabledVolumes.Add(new DisabledVolumeModel() { Driver = driver, Volume = valueName });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return _diabledVolumes;
            }

            set
            {
                // Copies the given sequence; null clears the cache and forces a reload on the next
                // read.
                _diabledVolumes = value?.ToList();
            }
        }

        /// <summary>
        /// Gets the list of customs column
        /// </summary>
        public IList<DmsCustomColumnModel> GetCustomColumns()
        {
            var customColumns = new List<DmsCustomColumnModel>();
            var cfgCustomColumns = _configService.GetConfigList(CustomColumConfigName);

            foreach (IConfig cfgCustomColumn in cfgCustomColumns)
            {
                // Entries with a null or empty value are skipped and produce no column.
                if (cfgCustomColumn != null && !string.IsNullOrEmpty(cfgCustomColumn.StringValue))
                {
                    var customColumn = new DmsCustomColumnModel();
                    // The entry's value name becomes the column ID whether or not the value below
                    // parses.
                    customColumn.ColumnID = cfgCustomColumn.ValueName;

                    // The value is expected as "Title:DMS:Volume:DocumentType:Attribute", for
                    // example "Author:D1:[All]:Memo:author" gives Volume "[All]", which makes the
                    // column visible on every volume of D1.
                    var cfgValues = cfgCustomColumn.StringValue.Split(':');
                    // Any other part count, such as a colon inside one of the parts, leaves every
                    // field but ColumnID unset, yet the column is still added.
                    if (cfgValues.Length == 5)
                    {
                        customColumn.Title = cfgValues[0];
                        customColumn.DMS = cfgValues[1];
                        customColumn.Volume = cfgValues[2];
                        customColumn.DocumentType = cfgValues[3];
                        customColumn.Attribute = cfgValues[4];
                    }

                    customColumns.Add(customColumn);
                }
            }

            return customColumns;
        }

        /// <summary>
        /// Gets the list of filters
        /// </summary>
        public Task<IList<DmsFilterModel>> GetFilters()
        {
            IList<DmsFilterModel> filters = new List<DmsFilterModel>();

            var cfgMenuItems = _configService.GetConfigList("GARVANEX.BrowserDialog");
            foreach (IConfig cfgMenuItem in cfgMenuItems)
            {
                // Only the "PublicFilter" entry of the browser dialog config holds filters; other
                // value names in that list are ignored.
                if (cfgMenuItem != null && !string.IsNullOrEmpty(cfgMenuItem.StringValue) && cfgMenuItem.ValueName == "PublicFilter")
                {
                    // The stored text holds one filter per line, in the form "Name|Expression", as
                    // written by UpdateFilters.
                    var values = cfgMenuItem.StringValue.Split('\n');

                    foreach (var value in values)
                    {
                        var cfgValues = value.Split('|');
                        // Lines without exactly one '|' are dropped; this includes the empty line
                        // after the trailing newline that UpdateFilters writes, and expressions
                        // that themselves contain '|'.
                        if (cfgValues.Length == 2)
                        {
                            DmsFilterModel filter = new DmsFilterModel();
                            filter.FilterName = cfgValues[0];
                            filter.FilterExpression = cfgValues[1];

                            filters.Add(filter);
                        }
                    }
                }
            }

            // The work is synchronous; the result is only wrapped in a completed task.
            return Task.FromResult(filters);
        }

        /// <summary>
        /// Update filter
        /// </summary>
        public bool UpdateFilters(System.Collections.IEnumerable filters)
        {
            try
            {
                var stringMenu = "";

                // Each element is cast to DmsFilterModel; an element of another type throws
                // InvalidCastException, which the catch below logs before returning false.
                foreach (DmsFilterModel filter in filters)
                {
                    // Every entry ends with "\n", so two filters give "A|x\nB|y\n"; an empty
                    // sequence saves an empty string, which GetFilters then skips, returning no
                    // filters.
                    stringMenu = stringMenu + filter.FilterName + "|" + filter.FilterExpression + "\n";
                }

                var menuConfigName = "GARVANEX.BrowserDialog";
                var valueConfigName = "PublicFilter";
                // The new config uses the same name and value name that GetFilters reads, so the
                // saved text is what the next GetFilters call parses.
                IConfig config = _configService.CreateConfig();
                config.Name = menuConfigName;
                config.ValueName = valueConfigName;
                config.StringValue = stringMenu;
                config.Save();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                return false;
            }
        }

        /// <summary>
        /// Determines if the custom column configuration is visible for dms and volume
        /// </summary>
        public bool IsVisibleCustomColumn(DmsCustomColumnModel column, string dms, string volume)
        {
            var isAllCfg = string.Compare(column.Volume, CustomColumnAllText, true) == 0;
            // The DMS must match case-insensitively. The volume then matches if the column's
            // volume is "[All]" in any case, if no volume is given (null), or if the two names are
            // equal ignoring case.
            return (string.Compare(column.DMS, dms, true) == 0 && (isAllCfg || volume == null || string.Compare(column.Volume, volume, true) == 0));
        }

        /// <summary>
        /// Gets EnableVolumeMapping
        /// </summary>
        /// <returns></returns>
        public bool IsEnabledUserMappingVolume(string driver)
        {
            // The key is the driver followed by ":EnableUserMappingVolume". TryParse leaves result
            // false when the setting is missing or not a boolean, so only "true" in any case
            // enables mapping.
            bool.TryParse(this._appSetting[driver + ":EnableUserMappingVolume"], out var result);
            return result;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Gets the pdf Server route used for PDF conversions. 
        /// if value is null or empty string or incorrect the conversion should be done by local plugin
        /// </summary>
        public string PdftronServer
        {
            get
            {
                if (_pdftronServer == null)
                {
                    try
                    {
                        // An exception from the settings lookup is caught below, and the route
                        // becomes empty.
                        var value = _appSetting["PdftronServer"];

                        if (!string.IsNullOrEmpty(value))
                        {
                            _pdftronServer = value;
                        }
                        else
                        {
                            // The empty string is cached like a real value, so a missing setting
                            // is not looked up again on later reads.
                            _pdftronServer = "";
                        }
                    }
                    catch
                    {
                        _pdftronServer = "";
                    }
                }

                return _pdftronServer;
            }
        }
    }
}
