using System;
using System.Collections;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic.Attributes
{
	/// <summary>
	/// Represents a specific attribute that will be displayed in the notification email subject.
	/// </summary>
	public class FormattedAttribute
	{
		#region Attributes

		/// <summary>
		/// The name of the attribute.
		/// </summary>
		private readonly IRegistryKey _attributeKey = null;

		#endregion Attributes

		#region Operations

		/// <summary>
		/// Initializes a new instance of the <see cref="FormattedAttribute" /> class.
		/// </summary>
		/// <param name="attributeKey">The attribute key.</param>
		/// <exception cref="ArgumentNullException">attributeKey - null</exception>
		public FormattedAttribute(IRegistryKey attributeKey)
		{
			if (attributeKey == null)
			{
				throw new ArgumentNullException("attributeKey");
			}

			_attributeKey = attributeKey;
		}

		#endregion Operations

		#region Properties

		/// <summary>
		/// Called when [name changed].
		/// </summary>
		public event EventHandler NameChanged;

		/// <summary>
		/// Used to get or set name.
		/// </summary>
		public string Name
		{
			get
			{
				return _attributeKey.Name;
			}
			set
			{
				ValidationHelper validationHelper = new ValidationHelper();

				if (!validationHelper.Validate(value, new string[] { "Formatted Attribute Name" }).IsValid)
				{
					//Sets the name of the notification email subject attribute is invalid.
					throw new Exception("Invalid name");
				}

				// Validation runs before the key is renamed, so an invalid name throws with the
				// key unchanged and no NameChanged raised.
				_attributeKey.Name = value;
				EventHandler handler = NameChanged;

				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Used to get or set format.
		/// </summary>
		public string Format
		{
			get
			{
				// Convert.ToString turns a missing (null) Format value into an empty string.
				return Convert.ToString(_attributeKey.GetValue("Format"));
			}
			set
			{
				_attributeKey.SetValue("Format", value);
			}
		}

		/// <summary>
		/// Used to get or set arguments.
		/// </summary>
		public string[] Arguments
		{
			get
			{
				IRegistryKey argumentsSubKey = _attributeKey.OpenSubKey("Arguments", false);
				ArrayList argumentsList = new ArrayList();

				// Without an "Arguments" subkey the result is an empty array, never null.
				if (argumentsSubKey != null)
				{
					int count = 0;

					// Arguments are stored as values named "0", "1", "2" and so on. Reading stops
					// at the first missing index, so values "0", "1" and "3" give two items.
					while (argumentsSubKey.HasValueName(Convert.ToString(count)))
					{
						argumentsList.Add(Convert.ToString(argumentsSubKey.GetValue(Convert.ToString(count))));
						count = count + 1;
					}
				}

				return (string[])argumentsList.ToArray(typeof(string));
			}
			set
			{
				IRegistryKey argumentsSubKey = _attributeKey.CreateSubKey("Arguments");

				// The value must not be null because its Length is read.
				for (int count = 0; count < value.Length; count++)
				{
					argumentsSubKey.SetValue(Convert.ToString(count), value[count]);
				}

				// Trailing values from the old list are removed so a shorter list leaves nothing
				// stale. Going from 4 arguments to 2 deletes "2" and "3".
				int next = value.Length;

				while (argumentsSubKey.HasValueName(Convert.ToString(next)))
				{
					argumentsSubKey.DeleteValue(Convert.ToString(next));
					next = next + 1;
				}
			}
		}
		#endregion Properties
	}
}
