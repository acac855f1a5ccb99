/*
 * Lists, saves, deletes and checks names of formatted attributes for the login service's Service
 * value. Reads use a fresh manager from the injected factory on each call. Edits go through one
 * presenter cached per instance: each edit begins with OnReset(Service), issues its change calls
 * and ends with OnSave. Save and remove report failure by returning false after logging, not by
 * throwing.
 */
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Attributes;
using log4net;
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using System.Linq;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
	public class FormattedAttribute : BaseAdminLogic
	{
		private VELTATIA.TRS.Common.Core.Logic.Attributes.FormattedAttributesPresenter _attribute;

		private string _service;

		[Dependency]
		public Func<IAttributeMapping> CreateAttributeMapping { get; set; }

		[Dependency]
		public Func<FormattedAttributeManager> CreateFormattedAttributeManager { get; set; }

		[Dependency]
		public Func<VELTATIA.TRS.Common.Core.Logic.Attributes.FormattedAttributesPresenter> FormattedAttributesPresenter { get; set; }

		/// <summary>
		/// Created on first access from the injected factory and reused afterwards; it stays null
		/// while no factory is injected.
		/// </summary>
		public VELTATIA.TRS.Common.Core.Logic.Attributes.FormattedAttributesPresenter Attribute
		{
			get
			{
				if (_attribute == null && this.FormattedAttributesPresenter != null)
				{
					_attribute = this.FormattedAttributesPresenter();
				}

				return _attribute;
			}
		}

		/// <summary>
		/// Cached once a non-null value is read; if the login service gives a null Service, it is
		/// read again on the next access.
		/// </summary>
		public string Service
		{
			get
			{
				if (_service == null && this.ServiceHelper != null)
				{
					var loginService = this.ServiceHelper.LoginService;
					_service = loginService.Service;
				}

				return _service;
			}
		}

		public async Task<ArrayList> GetFormattedAttribute()
		{
			var formattedAttributeManager = this.CreateFormattedAttributeManager()
											.GetManager(this.Service);
			var arrayList = new ArrayList();
			var model = new FormattedAttributeModel();

			foreach (VELTATIA.TRS.Common.Core.Logic.Attributes.FormattedAttribute item in formattedAttributeManager.Attributes)
			{
				arrayList.Add(model.Data2Model(item));
			}

			return await Task.FromResult(arrayList);
		}

		public async Task<ArrayList> GetFormattedByName(string name)
		{
			var arrayList = new ArrayList();
			var model = new FormattedAttributeModel();
			var fommated = this.CreateFormattedAttributeManager().GetManager(this.Service).GetAttribute(name);

			arrayList.Add(model.Data2Model(fommated));

			return await Task.FromResult(arrayList);
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public async Task<bool> SaveFormula(FormattedAttributeModel model)
		{
			var parameters = new ArrayList();

			try
			{
				// The presenter is reused across calls, so it is reset to the current service
				// before any change is queued.
				this.Attribute.OnReset(this.Service);

				// Parameters marked Deleted are dropped. The rest keep their order and supply
				// their Attribute value to the argument list.
				foreach (var item in model.Parameter)
				{
					if (item.State == FormatParameterState.Deleted)
					{
						continue;
					}

					parameters.Add(item.Attribute);
				}

				// A null OldName means a new attribute. Otherwise the old attribute is selected,
				// renamed only for a non-empty Name and reformatted only for a non-null Format,
				// and its arguments are always replaced.
				if (model.OldName == null)
				{
					this.Attribute.OnAdding(model.Name, model.Format, parameters.ToArray(typeof(string)));
				}
				else
				{
					this.Attribute.OnChanged(model.OldName);

					if (!string.IsNullOrEmpty(model.Name))
					{
						this.Attribute.OnRenaming(model.Name);
					}

					if (model.Format != null)
					{
						this.Attribute.OnFormatChanged(model.Format);
					}

					this.Attribute.OnArgumentsChanged(parameters.ToArray(typeof(string)));
				}

				this.Attribute.OnSave();

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("Save Formula Failed", e);

				return await Task.FromResult(false);
			}
		}

		public async Task<bool> RemoveFormattedAttribute(string name)
		{
			try
			{
				this.Attribute.OnReset(this.Service);

				// A name found in the attribute mapping is not deleted, and the call returns
				// false, the same value used for failures.
				if (this.CreateAttributeMapping().Contains(name))
				{
					return await Task.FromResult(false);
				}

				this.Attribute.OnDeleting(name);

				this.Attribute.OnSave();

				return await Task.FromResult(true);
			}
			catch (Exception e)
			{
				Log.Error("Remove Formatted Attribute Failed", e);

				return await Task.FromResult(false);
			}
		}

		public async Task<object> CheckValidName(string name)
		{
			object result = new { duplicate = false, status = "" };

			// The duplicate check runs first, so a name that exists and is also invalid reports
			// "duplicate". An invalid name also sets duplicate to true.
			if (this.CreateFormattedAttributeManager().GetManager(this.Service).Contains(name))
			{
				result = new { duplicate = true, status = "duplicate" };
				return await Task.FromResult(result);
			}
			else if (!new ValidationHelper().Validate(name, "Formatted Attribute Name").IsValid)
			{
				result = new { duplicate = true, status = "invalid" };
				return await Task.FromResult(result);
			}

			return await Task.FromResult(result);
		}
	}
}
