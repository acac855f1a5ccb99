/*
 * Keeps per-DMS volume settings, which are aliases and hidden flags, in a property record, and
 * keeps Documentum Webtop URLs in named config entries, logging audit entries for the changes. The
 * two update entry points first call CheckConfig. It makes sure the local file system preference
 * exists and then loads or creates the stored properties key. They then open the property record
 * with that key, go down to the DMS volume options subkey, and apply the alias change and then the
 * hidden-volume change. The properties key and the add-new flag are instance state shared across
 * calls, so CheckConfig has to run before the record is opened.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Threading.Tasks;
using System.Data.SqlTypes;

using log4net;
using Unity;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core;


namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
	public class DmsManagement : BaseAdminLogic
	{
		private Hashtable _volumeAliasTable;
		private Hashtable _hiddenVolumeTable;
		private const string ConfigName = "VELTATIA.Documentum.Config";
		/// <summary>
		/// Set by AddNewFsServer; while true, UpdateVolumeAlias logs a Created audit entry in place
		/// of Modified or Removed, and nothing in this class sets it back to false.
		/// </summary>
		private bool isAddNewFsServer;
		private IConfig _configService;
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Properties

		[Dependency]
		public Func<IProperty> GetPropertyService { get; set; }

		[Dependency]
		public Func<IConfig> CreateConfig { get; set; }

		/// <summary>
		/// Created from the injected factory on first access and reused afterwards; stays null if
		/// no factory was injected.
		/// </summary>
		protected IConfig ConfigService
		{
			get
			{
				if (_configService == null && CreateConfig != null)
				{
					_configService = CreateConfig();
				}

				return _configService;
			}
		}

		/// <summary>
		/// -1 means no property record is known yet; CheckConfig loads the key from the stored
		/// config, or GetProperties sets it when it creates a new record.
		/// </summary>
		private long _propertiesKey = -1;
		#endregion
		public DmsManagement() : base()
		{
			_volumeAliasTable = new Hashtable();
			_hiddenVolumeTable = new Hashtable();
		}

		/// <summary>
		/// Runs CheckConfig, writes the alias and hidden-volume settings for the volume, and for
		/// Documentum also stores the Webtop URL; any failure is logged and rethrown.
		/// </summary>
		public async Task<bool> UpdateOrRemoveDmsManagement(DmsManagementModel data)
		{
			try
			{
				CheckConfig();

				// This open depends on CheckConfig having set _propertiesKey beforehand.
				var propService = GetPropertyService() as Property;
				var prop = propService.Open(GetServiceHelper().LoginService.Service, new SqlInt64(_propertiesKey)) as Property;
				prop = prop.OpenSubKey("BrowseDialogOptions\\VolumeOptions\\DMS") as Property;

				await UpdateVolumeAlias(data, prop);
				await UpdateHiddenVolumes(data, prop);

				if (data.Dms == "Documentum")
				{
					await AddWebTopDocumentum(data);
				}

				return await Task.FromResult(true);
			}
			catch (Exception ex)
			{
				Log.Error("UpdateOrRemoveDmsManagement", ex);

				throw ex;
			}
		}

		/// <summary>
		/// Same path as UpdateOrRemoveDmsManagement without the Webtop step, but it first raises
		/// the add-new flag so the alias audit is recorded as a creation.
		/// </summary>
		public async Task<bool> AddNewFsServer(DmsManagementModel data)
		{
			try
			{
				CheckConfig();

				var propService = GetPropertyService() as Property;
				var prop = propService.Open(GetServiceHelper().LoginService.Service, new SqlInt64(_propertiesKey)) as Property;
				prop = prop.OpenSubKey("BrowseDialogOptions\\VolumeOptions\\DMS") as Property;
				isAddNewFsServer = true;

				await UpdateVolumeAlias(data, prop);
				await UpdateHiddenVolumes(data, prop);

				return await Task.FromResult(true);
			}
			catch (Exception ex)
			{
				Log.Error("AddNewFsServer", ex);

				throw ex;
			}
		}

		/// <summary>
		/// Writes under "&lt;Dms&gt;\VolumeAlias", for example "Documentum\VolumeAlias". When
		/// IsSameValue is true the volume's entry is deleted, otherwise it is set to
		/// NewVolumeAlias, and the parent record is saved before the audit entry is sent.
		/// </summary>
		private async Task<bool> UpdateVolumeAlias(DmsManagementModel data, Property prop)
		{
			try
			{
				var iProperty = prop.CreateSubKey(data.Dms + "\\VolumeAlias");
				if (data.IsSameValue)
				{
					iProperty.DeleteValue(data.Volume);
				}
				else
				{
					iProperty.SetValue(data.Volume, data.NewVolumeAlias);
				}
				prop.Save();

				if (isAddNewFsServer)
				{
					GetServiceHelper().AuditTrailService
						.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
							(int)AuditTrailCategory.SETTING, "AuditTrail.DmsManagementVolumeAlias.Created.3",
							true, new string[] { data.NewVolumeAlias, data.Dms, data.Volume }));
				}
				else
				{
					// Outside add-new mode, a change is audited only when NewVolumeAlias differs
					// from VolumeAlias, and a deletion is always audited as Removed.
					if (!data.IsSameValue)
					{
						if (data.NewVolumeAlias != data.VolumeAlias)
						{
							GetServiceHelper().AuditTrailService
								.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
									(int)AuditTrailCategory.SETTING, "AuditTrail.DmsManagementVolumeAlias.Modified.4",
									true, new string[] { data.Dms, data.Volume, data.VolumeAlias, data.NewVolumeAlias }));
						}
					}
					else
					{
						GetServiceHelper().AuditTrailService
							.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
								(int)AuditTrailCategory.SETTING, "AuditTrail.DmsManagementVolumeAlias.Removed.3",
								true, new string[] { data.NewVolumeAlias, data.Dms, data.Volume }));
					}
				}

				return await Task.FromResult(true);
			}
			catch (Exception ex)
			{
				Log.Error("UpdateVolumeAlias", ex);

				throw ex;
			}
		}

		/// <summary>
		/// Under "&lt;Dms&gt;\DisabledVolumes" a hidden volume gets the value true and a visible
		/// one has its entry deleted; only hiding is audited.
		/// </summary>
		public async Task<bool> UpdateHiddenVolumes(DmsManagementModel data, Property prop)
		{
			try
			{
				var iProperty = prop.CreateSubKey(data.Dms + "\\DisabledVolumes");
				if (data.IsHidden)
				{
					iProperty.SetValue(data.Volume, data.IsHidden);
				}
				else
				{
					iProperty.DeleteValue(data.Volume);
				}
				prop.Save();

				if (data.IsHidden)
				{
					GetServiceHelper().AuditTrailService
						.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
							(int)AuditTrailCategory.SETTING, "AuditTrail.DmsManagement.HiddenVolumes.3",
							new string[] { data.Dms, data.Volume, data.IsHidden.ToString() }));
				}

				return await Task.FromResult(true);
			}
			catch (Exception ex)
			{
				Log.Error("UpdateHiddenVolumes", ex);

				throw ex;
			}
		}

		/// <summary>
		/// Stores the URL in the config named by ConfigName, under the volume name, and saves a
		/// null URL as an empty string.
		/// </summary>
		public async Task<bool> AddWebTopDocumentum(DmsManagementModel data)
		{
			try
			{
				var config = CreateConfig();
				config.Name = ConfigName;
				config.ValueName = data.Volume;
				if (data.WebtopUrl == null)
				{
					config.StringValue = string.Empty;
				}
				else
				{
					config.StringValue = data.WebtopUrl;
				}
				config.Save();

				return await Task.FromResult(true);
			}
			catch (Exception ex)
			{
				Log.Error("AddWebTopDocumentum", ex);

				throw ex;
			}
		}

		/// <summary>
		/// Reads the URL back through the lazily created ConfigService, using the same config name
		/// and value name that AddWebTopDocumentum writes.
		/// </summary>
		public async Task<string> GetWebTopDocumentum(string valueName)
		{
			try
			{
				return await Task.FromResult(ConfigService.GetConfig(ConfigName, valueName).StringValue);
			}
			catch (Exception ex)
			{
				Log.Error("GetWebTopDocumentum", ex);

				throw ex;
			}
		}

		/// <summary>
		/// Ensures two config entries exist, treating a null result or ID 0 as not stored. The
		/// "Allow Local File System" preference is inserted as "true" and audited. The "Properties
		/// Key" entry is either read into _propertiesKey or created from it.
		/// </summary>
		private void CheckConfig()
		{
			var config = CreateConfig();
			var allow = config.GetConfig("Preferences", "Allow Local File System");
			if (allow == null || allow.ID == 0)
			{
				// Reuses the unsaved object the lookup returned when there is one, and creates a
				// fresh one only on null.
				allow = allow ?? CreateConfig();
				allow.Name = "Preferences";
				allow.ValueName = "Allow Local File System";
				allow.StringValue = "true";

				// Auditrail
				GetServiceHelper().AuditTrailService
					.AuditAsync(new TrsHistory(GetServiceHelper().LoginService.User.ID,
						(int)AuditTrailCategory.SETTING, "AuditTrail.DmsManagement.LocalFileSystem.1",
						new string[] { allow.StringValue }));

				allow.InsertDb();
			}

			config = config.GetConfig("Dms Manager", "Properties Key");
			if (config == null || config.ID == 0)
			{
				config = CreateConfig();
				config.Name = "Dms Manager";
				config.ValueName = "Properties Key";

				// With no key yet, GetProperties creates and saves a new record, which sets
				// _propertiesKey before it is written into the config.
				if (_propertiesKey == -1)
				{
					GetProperties("BrowseDialogOptions\\VolumeOptions\\DMS").Save();
				}

				config.StringValue = _propertiesKey.ToString();
				config.InsertDb();
			}
			else
			{
				// Convert.ToInt64 throws on a non-numeric stored value, and the caller logs and
				// rethrows it.
				_propertiesKey = Convert.ToInt64(config.StringValue);
			}
		}

		/// <summary>
		/// Opens the record for _propertiesKey, or creates and saves a new one and remembers its
		/// ID, then creates the subkey unless StringHelper reports it empty. Errors are logged and
		/// give null.
		/// </summary>
		public Property GetProperties(string subKey)
		{
			try
			{
				var propService = GetPropertyService() as Property;
				Property prop;

				if (_propertiesKey == -1)
				{
					prop = propService.Create(GetServiceHelper().LoginService.Service) as Property;
					prop.Save();
					_propertiesKey = prop.ID;
				}
				else
				{
					prop = propService.Open(GetServiceHelper().LoginService.Service, new SqlInt64(_propertiesKey)) as Property;
				}

				if (!StringHelper.IsNullOrEmpty(subKey, true))
				{
					prop = prop.CreateSubKey(subKey) as Property;
				}

				return prop;
			}
			catch (Exception ex)
			{
				Log.Error("GetProperties", ex);

				return null;
			}
		}
	}
}
