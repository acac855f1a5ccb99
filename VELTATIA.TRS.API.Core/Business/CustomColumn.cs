/*
 * Maintains the custom column definitions and supplies the option lists used to edit them. A
 * submitted list of columns is matched by ColumnID against the stored columns, and each stored
 * column is then updated, inserted or deleted. The result is read back through the browse dialog
 * cache. The option lookups narrow step by step: drivers, then a driver's volumes, then a volume's
 * document types, then the attributes for a document type. Collaborators come in through the
 * constructor and through property-injected factories, and Dispose drops those references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;

using Microsoft.AspNetCore.SignalR;

using log4net;

using VELTATIA.TRS.Cache;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Attributes;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using Unity;

namespace VELTATIA.TRS.API.Core.Business;
public class CustomColumn: BaseDmsBusiness
{
	private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	public IServiceHelper ServiceHelper {get; set;}

	/// <summary>
	/// Unity fills these factory properties after construction, and each use calls the factory
	/// rather than holding one shared instance in a field.
	/// </summary>
	[Dependency]
	public Func<FormattedAttributeManager> CreateFormattedAttributeManager { get; set; }

	[Dependency]
	public Func<BrowseDialogCache> GetBrowseDialogCache { get; set; }

	[Dependency]
	public Func<DmsCustomColumn> CreateDmsCustomColumn { get; set; }

	public CustomColumn(
		IServiceHelper serviceHelper,
		Func<IDmsMetaRepository> dmsMetaRepositoryFactory,
		Func<IDmsManager> dmsManagerFactory,
		Func<IDmsValidation> dmsValidationFactory,
		Func<DmsConfigurationService> dmsConfigFactory
	) : base(dmsMetaRepositoryFactory, dmsManagerFactory, dmsValidationFactory, dmsConfigFactory)
	{
		this.ServiceHelper = serviceHelper;
	}

    /// <summary>
    /// Non-admins get an empty list and storage is not touched. Example: stored IDs 1, 2 and 3 with
    /// input IDs 1 (new title) and 4 means 1 is updated, 4 is inserted, and 2 and 3 are deleted. If
    /// an ID repeats in the input, its second entry no longer finds a stored match and is inserted.
    /// </summary>
    public async Task<List<DmsCustomColumnModel>> ApplyCustomColumnChanges(List<DmsCustomColumnModel> dmsCustomColumnModels)
    {
        if (!CanModify())
        {
            return await Task.FromResult(new List<DmsCustomColumnModel>());
        }

        var oldColumns = CreateDmsCustomColumn().GetCustomColumns(); ;
        foreach (var cc in dmsCustomColumnModels)
        {
            var colId = cc.ColumnID;
            var title = cc.Title;
            var dms = cc.DMS;
            var volume = cc.Volume;
            var docType = cc.DocumentType;
            var attrib = cc.Attribute;
            DmsCustomColumn oldCol = oldColumns.FirstOrDefault(x => x.ColumnID == colId);
            if (oldCol != null)
            {
                // first see what's in the db that we will update or remove 
                oldColumns.Remove(oldCol);
                // Writes only when one of the five editable fields differs, so unchanged columns
                // cause no database update.
                if (oldCol.Title != title || oldCol.DMS != dms || oldCol.Volume != volume || oldCol.DocumentType != docType || oldCol.Attribute != attrib)
                {
                    // then see if we need to update it 
                    oldCol.Title = title;
                    oldCol.DMS = dms;
                    oldCol.Volume = volume;
                    oldCol.DocumentType = docType;
                    oldCol.Attribute = attrib;
                    oldCol.UpdateDb();
                }
            }
            else
            {
                // we create a new one then
                oldCol = CreateDmsCustomColumn();
                oldCol.ColumnID = colId;
                oldCol.Title = title;
                oldCol.DMS = dms;
                oldCol.Volume = volume;
                oldCol.DocumentType = docType;
                oldCol.Attribute = attrib;
                oldCol.InsertDb();
            }
        }

        // everything left over must be deleted from the database 
        foreach (var dmsCustomColumn in oldColumns)
        {
            dmsCustomColumn.DeleteDb();
        }

        // Reads back through the refreshed cache, so the caller sees stored state after the writes
        // rather than its own input echoed.
        return await GetCustomColumns();
    }

    private bool CanModify()
    {
        // Casts the logged-in user to TrsUser, so a user object of any other type throws instead
        // of returning false.
        if (((TrsUser)this.ServiceHelper.LoginService.User).IsAdmin())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Refreshes the cache before reading so that writes made just before are visible. The six
    /// fields are then copied into models, and a completed task is returned.
    /// </summary>
    public Task<List<DmsCustomColumnModel>> GetCustomColumns()
    {
        var columns = new List<DmsCustomColumnModel>();
        var dialogCache = GetBrowseDialogCache();
        dialogCache.RefreshDmsCustomColumns();
        var cols = dialogCache.DmsCustomColumns;
        columns.AddRange(
            cols.Select(
                col => new DmsCustomColumnModel
                {
                    Attribute = col.Attribute,
                    ColumnID = col.ColumnID,
                    DMS = col.DMS,
                    DocumentType = col.DocumentType,
                    Title = col.Title,
                    Volume = col.Volume,
                }));

        return Task.FromResult(columns);
    }

	/// <summary>
	/// Keeps only the driver names whose endpoint supports custom columns. The endpoint is found by
	/// a case-insensitive match on the map's values, and a name with no match passes a null
	/// endpoint to CanSupportCustomColumn.
	/// </summary>
	public Task<List<string>> GetDrivers()
	{
		var driverNames = new List<string>();
		var currentDriverNames = ServiceHelper.DmsManager.GetDriverNameList();
		using var repo = ServiceHelper.GetDmsMetaRepository();
		// AddRange enumerates the lazy Where at once, so the lambda uses the repository before the
		// using declaration disposes it at method exit.
		driverNames.AddRange(
			currentDriverNames.Where(d =>
		{
			string driverEndpoint
				= repo.EndPointToDriver.Where(x => string.Compare(x.Value, d, true) == 0).Select(x => x.Key).FirstOrDefault();

			return repo.CanSupportCustomColumn(driverEndpoint);
		}));
		return Task.FromResult(driverNames);
	}

	/// <summary>
	/// "[All]" is always the first entry, so an unknown driver yields a list holding only that
	/// entry. Unlike the document type and attribute lookups, errors here are logged and rethrown.
	/// </summary>
	public Task<List<string>> GetVolumes(string selectedDriver)
	{
		var volumes = new List<string>();
		try
		{
			volumes.Add("[All]");
			var driverName = System.Convert.ToString(selectedDriver);
			if (ServiceHelper.DmsManager.GetDriverNameList().Contains(driverName))
			{
				IList<DmsVolume> dmsVolumes = null;
				string driverEndPoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
				using (LogTimerFactory.DMSTimer(Log, "cbVolume_DropDown"))
				{
					using var repo = ServiceHelper.GetDmsMetaRepository();
					dmsVolumes = repo.Volumes(driverEndPoint);
				}

				volumes.AddRange(dmsVolumes.Select(vl => vl.Name));
			}

			return Task.FromResult(volumes);
		}
		catch (Exception ex)
		{
			if (Log.IsErrorEnabled)
			{
				Log.Error("GetVolumes threw exception: ", ex);
			}

			throw;
		}
	}

	/// <summary>
	/// Returns an empty list for an unknown driver, an empty volume name or an unresolved volume.
	/// Otherwise the native document types come back sorted by the default string comparer. Errors
	/// are logged and swallowed, and because docTypes is filled only at the last step, a failure
	/// returns an empty list.
	/// </summary>
	public async Task<List<string>> GetDocTypeAsync(string selectedDriver, string selectedVolume)
	{
		var docTypes = new List<string>();
		try
		{
			var driverName = System.Convert.ToString(selectedDriver);
			if (!ServiceHelper.DmsManager.GetDriverNameList().Contains(driverName) || string.IsNullOrEmpty(selectedVolume))
			{
				return await Task.FromResult(docTypes);
			}

			var dmsVolume = await GetVolume(driverName, selectedVolume, true);
			if (dmsVolume == null)
			{
				return await Task.FromResult(docTypes);
			}

			List<string> dmsDocTypes = null;
			using (LogTimerFactory.DMSTimer(Log, "GetDocTypeAsync"))
			{
				using var repo = ServiceHelper.GetDmsMetaRepository();
				dmsDocTypes = repo.VolumeGetNativeDocTypes(dmsVolume);
			}

			docTypes.AddRange(dmsDocTypes.OrderBy(x => x).ToArray());
		}
		catch (Exception ex)
		{
			if (Log.IsErrorEnabled) { Log.Error("GetDocTypeAsync threw exception: ", ex); }
		}

		return await Task.FromResult(docTypes);
	}

	/// <summary>
	/// Lists the volume's native attributes for the document type, followed by the formatted
	/// attribute names for the current login service. An empty volume name gives an empty list. If
	/// an exception occurs after the native list is fetched, that partial list is still returned.
	/// </summary>
	public async Task<List<string>> GetAttributesAsync(string selectedDriver, string selectedVolume, string selectedDocType)
	{
		List<string> names = new();
		if (!string.IsNullOrEmpty(selectedVolume))
		{
			try
			{
				var dmsManager = this.ServiceHelper.DmsManager;
				DmsVolume v = await GetVolume(selectedDriver, selectedVolume, true);
				using (LogTimerFactory.DMSTimer(Log, "GetAttributesAsync"))
				{
					using IDmsMetaRepository repo = ServiceHelper.GetDmsMetaRepository();
					{
						names = repo.VolumeGetAttributeList(v, selectedDocType).ToList();
						var formAttrManager = CreateFormattedAttributeManager().GetManager(ServiceHelper.LoginService.Service);
						foreach (var name in formAttrManager.Names)
						{
							names.Add(name);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (Log.IsErrorEnabled)
				{
					Log.Error("GetAttributesAsync threw exception: ", ex);
				}
			}
		}

		return names == null ? await Task.FromResult(new List<string>()) : await Task.FromResult(names);

	}

    /// <summary>
    /// Base cleanup runs first, then the injected references are cleared.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        ServiceHelper = null;
        CreateFormattedAttributeManager = null;
        GetBrowseDialogCache = null;
        CreateDmsCustomColumn = null;
    }
}
