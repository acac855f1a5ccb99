using System;
using System.Collections;
using System.Linq;

using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Attribute;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using Unity.Lifetime;

namespace VELTATIA.TRS.Common.Core.Logic.Attributes
{
	/// <summary>
	/// Manage attributes that will be displayed in the notification email subject.
	/// </summary>
	public class FormattedAttributeManager : ICloneable
	{
		#region Attributes

		/// <summary>
		/// The name.
		/// </summary>
		private string _name = null;

		/// <summary>
		/// The subject attribute registry.
		/// </summary>
		private IRegistry _registry = null;

		/// <summary>
		/// The attributes.
		/// </summary>
		private ArrayList _attributes = null;

		/// <summary>
		/// The names.
		/// </summary>
		private string[] _names = null;

		/// <summary>
		/// Create factory.
		/// </summary>
		[Dependency]
		public Func<RegistryFactory> CreateRegistryFactory { get; set; }

		/// <summary>
		/// Create an FormattedAttribute Manager.
		/// </summary>
		[Dependency]
		public Func<FormattedAttributeManager> CreateFormattedAttributeManager { get; set; }

		/// <summary>
		/// Create a Cache Factory.
		/// </summary>
		[Dependency]
		public Func<ICacheFactory> GetCacheFactory { get; set; }

		#endregion Attributes

		#region Operations

		/// <summary>
		/// Initializes a new instance of the <see cref="FormattedAttributeManager" /> class.
		/// </summary>
		public FormattedAttributeManager()
		{
		}

		/// <summary>
		/// Initializes this instance with specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public void Initialize(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public object Clone()
		{
			// Only the name is copied. The clone loads its own registry and lists lazily, so its
			// edits do not show in the instance it came from.
			FormattedAttributeManager clone = this.CreateFormattedAttributeManager();

			clone.Initialize(_name);
			return clone;
		}

		/// <summary>
		/// Get the instance of Service Helper.
		/// </summary>
		[Dependency]
		public Func<IServiceHelper> ServiceHelper { get; set; }

		#endregion Operations

		#region Methods

		/// <summary>
		/// Gets the manager.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The managaer.</returns>
		public FormattedAttributeManager GetManager(string name)
		{
			// A single cache keyed by this type's full name holds managers by registry name.
			// Callers asking for the same name share one instance until Save clears the cache.
			ICacheManager manager = this.GetCacheFactory().GetCacheManager(typeof(FormattedAttributeManager).FullName);
			FormattedAttributeManager attributeManager = (FormattedAttributeManager)manager.GetData(name);

			if (attributeManager == null)
			{
				attributeManager = this.CreateFormattedAttributeManager();
				attributeManager.Initialize(name);
				manager.AddOrUpdate(name, attributeManager);
			}

			return attributeManager;
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Used to get the registration.
		/// </summary>
		private IRegistry Registry
		{
			get
			{
				if (_registry == null)
				{
					// The registry from the factory is cloned, so edits go to this manager's copy
					// and not to the instance the factory returned.
					_registry = (IRegistry)(this.CreateRegistryFactory().CreateRegistry(_name)).Clone();
				}

				return _registry;
			}
		}

		/// <summary>
		/// Used to get the attribute.
		/// </summary>
		public FormattedAttribute[] Attributes
		{
			get
			{
				if (_attributes == null)
				{
					ArrayList attributes = new ArrayList();
                    // The "Formatted Attributes" key must exist; its subkeys are enumerated
                    // directly.
                    IRegistryKey attributesKey = Registry.System.OpenSubKey("Formatted Attributes", false);

					foreach (IRegistryKey attributeKey in attributesKey.GetSubKeys())
					{
						FormattedAttribute attribute = new FormattedAttribute(attributeKey);
						// Subscribing lets a rename clear the cached Names.
						attribute.NameChanged += OnNameChanged;
						attributes.Add(attribute);
					}

					_attributes = attributes;
				}

				// A new array is returned on every call, so callers cannot change the cached list.
				return (FormattedAttribute[])_attributes.ToArray(typeof(FormattedAttribute));
			}
		}

		/// <summary>
		/// Used to get the name.
		/// </summary>
		public string[] Names
		{
			get
			{
				if (_names == null)
				{
					ArrayList names = new ArrayList();

					foreach (FormattedAttribute attribute in Attributes)
					{
						names.Add(attribute.Name);
					}

					_names = (string[])names.ToArray(typeof(string));
				}

				return _names;
			}
		}

		/// <summary>
		/// Save changes made to the subject attribute.
		/// </summary>
		public void Save()
		{
			// _registry is set only once Registry has been read. If it was never read, nothing
			// changed, so there is nothing to save and the cache is kept.
			if (_registry == null)
			{
				//There was no subject attribute changes were made.
				return;
			}

			Registry.Save();
			// Clearing the cache after saving makes the next GetManager build a manager from the
			// saved data.
			this.GetCacheFactory().GetCacheManager(typeof(FormattedAttributeManager).FullName).ClearCache();
		}

		/// <summary>
		/// Return true if the name of existence.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		/// Return true if the name of existence
		/// </returns>
		public bool Contains(string name)
		{
			return StringHelper.EqualsAny(new string[] { name }, Names, true, true, true);
		}

		/// <summary>
		/// To add an attribute.
		/// </summary>
		/// <param name="name">The name of the add.</param>
		/// <returns>The attribute after added.</returns>
		public FormattedAttribute Add(string name)
		{
			ValidationHelper validationHelper = new ValidationHelper();

			if (!validationHelper.Validate(name, new string[] { "Formatted Attribute Name" }).IsValid)
			{
				//To add the name of the notification email subject attribute is invalid.
				throw new Exception("Invalid name");
			}

			IRegistryKey attributesKey = Registry.System.OpenSubKey("Formatted Attributes", false);
			IRegistryKey attributeKey = attributesKey.CreateSubKey(name);
			FormattedAttribute attribute = new FormattedAttribute(attributeKey);
			attribute.NameChanged += OnNameChanged;

			// If the list has not been loaded yet, the new key is picked up when Attributes first
			// reads the registry. Adding it here too would list it twice.
			if (_attributes != null)
			{
				_attributes.Add(attribute);
			}

			// Names is rebuilt on next access so it includes the new attribute.
			_names = null;

			return attribute;
		}

		/// <summary>
		/// Delete the specified attribute.
		/// </summary>
		/// <param name="name">The name.</param>
		public void Delete(string name)
		{
			try
			{
                IRegistryKey attributesKey = Registry.System.OpenSubKey("Formatted Attributes", false);
				attributesKey.DeleteSubKeyTree(name);
			}
			finally
			{
				// The caches are dropped even if the delete throws, so the next read reloads from
				// the registry.
				_attributes = null;
				_names = null;
			}
		}

		/// <summary>
		/// Gets the attribute.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The attribute.</returns>
		public FormattedAttribute GetAttribute(string name)
		{
			// Returns the first match, or null when no attribute has that name.
			foreach (FormattedAttribute attribute in Attributes)
			{
				if (StringHelper.Equals(attribute.Name, name, true, true, true))
				{
					return attribute;
				}
			}

			return null;
		}

		/// <summary>
		/// Called when [name changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnNameChanged(object sender, EventArgs e)
		{
			_names = null;
		}

		#endregion Methods
	}
}
