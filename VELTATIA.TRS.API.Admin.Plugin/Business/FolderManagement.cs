/*
 * Offers list, add, modify, delete and validation operations for two configured folder lists, copy
 * folders and compile output folders. Each operation calls the synchronous static
 * FolderManagementLogic and wraps the result in an already completed task. Every method has the
 * same shape: call the logic, return its result or true, and on any exception log it and rethrow
 * it to the caller. Add and modify first pass the location through UpdateLocationfolder and then
 * trim name and location. The validation methods trim their inputs the same way, so checks see the
 * values that would be stored.
 */
using VELTATIA.TRS.API.Admin.Plugin.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Configuration.Logic;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
	public class FolderManagement : BaseAdminLogic
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public async Task<List<FolderManagementModel>> GetListCopyFolder()
		{
			try
			{
				// The stored list is read as a ConfigCollection, and each IConfig entry becomes
				// one FolderManagementModel, in collection order.
				return await Task.FromResult((FolderManagementLogic.GetConfigInstance().GetConfigList(FolderManagementLogic.CopyFolder) as ConfigCollection).Cast<VELTATIA.TRS.Common.Configuration.Interface.IConfig>().Select(item => new FolderManagementModel(item)).ToList());

			}
			catch (Exception e)
			{
				Log.Error("GetListCopyFolder", e);

				throw e;
			}
		}

		public async Task<List<FolderManagementModel>> GetListOutputFolder()
		{
			try
			{
				return await Task.FromResult((FolderManagementLogic.GetConfigInstance().GetConfigList(FolderManagementLogic.CompileOutputFolder) as ConfigCollection).Cast<VELTATIA.TRS.Common.Configuration.Interface.IConfig>().Select(item => new FolderManagementModel(item)).ToList());
			}
			catch (Exception e)
			{
				Log.Error("GetListOutputFolder", e);

				throw e;
			}
		}

		public async Task<bool> DeleteCopyFolder(string name)
		{
			try
			{
				// Returns true only when the delete call completes; failures surface as
				// exceptions, never as false.
				FolderManagementLogic.DeleteCopyfolder(name);

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("GetListOutputFolder", e);

				throw e;
			}
		}

		public async Task<bool> DeleteOutputFolder(string name)
		{
			try
			{
				FolderManagementLogic.DeleteOutputfolder(name);

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("GetListOutputFolder", e);

				throw e;
			}
		}

		public async Task<bool> AddNewCopyFolder(DataFolderModel dataCopy)
		{
			try
			{
				// The normalized location is written back onto the caller's model before trimming,
				// so the caller's object holds the normalized but untrimmed value.
				dataCopy.StringValue = FolderManagementLogic.UpdateLocationfolder(dataCopy.StringValue);

				FolderManagementLogic.AddnewCopyfolder(dataCopy.ValueName.Trim(), dataCopy.StringValue.Trim());

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("AddNewCopyFolder", e);

				throw e;
			}
		}

		public async Task<bool> AddNewOuputFolder(DataFolderModel dataOutput)
		{
			try
			{
				dataOutput.StringValue = FolderManagementLogic.UpdateLocationfolder(dataOutput.StringValue);

				FolderManagementLogic.AddnewOuputfolder(dataOutput.ValueName.Trim(), dataOutput.StringValue.Trim());

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("AddNewOuputFolder", e);

				throw e;
			}
		}

		public async Task<Dictionary<int, object>> CheckValidationCopy(string name, string locate)
		{
			try
			{
				// The logic result is cast to Dictionary<int, object>. A result of another type
				// raises an InvalidCastException, which is logged and rethrown like any other
				// failure.
				return await Task.FromResult((Dictionary<int, object>)FolderManagementLogic.ValidateAddnewCopyfolder(name.Trim(), locate.Trim()));
			}
			catch (Exception e)
			{
				Log.Error("CheckValidationCopy", e);

				throw e;
			}
		}

		public async Task<Dictionary<int, object>> CheckValidationOutput(string name, string locate)
		{
			try
			{
				return await Task.FromResult((Dictionary<int, object>)FolderManagementLogic.ValidateAddnewOutputfolder(name.Trim(), locate.Trim()));
			}
			catch (Exception e)
			{
				Log.Error("CheckValidationOutput", e);

				throw e;
			}
		}

		public async Task<bool> ModifyCopyFolder(DataFolderModel dataCopy)
		{
			try
			{
				dataCopy.StringValue = FolderManagementLogic.UpdateLocationfolder(dataCopy.StringValue);

				// SelectedFolder identifies the existing entry and is passed without trimming,
				// while the new name and location are trimmed.
				FolderManagementLogic.ModifyCopyfolder(dataCopy.SelectedFolder, dataCopy.ValueName.Trim(), dataCopy.StringValue.Trim());

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("ModifyCopyFolder", e);

				throw e;
			}
		}

		public async Task<bool> ModifyOuputFolder(DataFolderModel dataCopy)
		{
			try
			{
				dataCopy.StringValue = FolderManagementLogic.UpdateLocationfolder(dataCopy.StringValue);

				FolderManagementLogic.ModifyOuputfolder(dataCopy.SelectedFolder, dataCopy.ValueName.Trim(), dataCopy.StringValue.Trim());

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("ModifyOuputFolder", e);

				throw e;
			}
		}

		public async Task<Dictionary<int, object>> CheckValidationModifyCopy(string selectedFolder, string name, string locate)
		{
			try
			{
				// As in the modify methods, selectedFolder is passed unchanged and only name and
				// location are trimmed before validation.
				return await Task.FromResult((Dictionary<int, object>)FolderManagementLogic.ValidateModifyCopyfoder(selectedFolder, name.Trim(), locate.Trim()));
			}
			catch (Exception e)
			{
				Log.Error("CheckValidationModifyCopy", e);

				throw e;
			}
		}

		public async Task<Dictionary<int, object>> CheckValidationModifyOutput(string selectedFolder, string name, string locate)
		{
			try
			{
				return await Task.FromResult((Dictionary<int, object>)FolderManagementLogic.ValidateModifyOutputfolder(selectedFolder, name.Trim(), locate.Trim()));
			}
			catch (Exception e)
			{
				Log.Error("CheckValidationModifyOutput", e);

				throw e;
			}
		}
	}
}
