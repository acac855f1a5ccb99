/*
 * Holds one name and value string pair. It also offers factory methods that flatten an exception
 * chain or a list of objects into such pairs. The factories ignore the instance they are called
 * on.
 */
using System;
using System.Collections.Generic;

using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Data.Logic
{
	public class NameValueItem : INameValueItem
	{
		#region -- Constructors --

		public NameValueItem()
		{
			Name = string.Empty;
			Value = string.Empty;
		}

		public NameValueItem(string name, string value)
		{
			Name = name;
			Value = value;
		}

		#endregion


		#region -- Public Methods --

		public string Name { get; set; }

		public string Value { get; set; }

		#endregion


		#region -- Public Factories --

		/// <summary>
		/// Walks from the outer exception down to the innermost, adding five items per level, so an
		/// exception with one inner exception yields ten items in that order. Null returns an empty
		/// list.
		/// </summary>
		public IEnumerable<INameValueItem> FromException(Exception exception)
		{
			List<INameValueItem> values = new List<INameValueItem>();

			while(exception != null)
			{
				values.Add(new NameValueItem("Exception Message", exception.Message));
				values.Add(new NameValueItem("Exception StackTrace", exception.StackTrace));
				values.Add(new NameValueItem("Exception Type", exception.GetType().FullName));
				values.Add(new NameValueItem("Exception Source", exception.Source));
				values.Add(new NameValueItem("Exception HelpLink", exception.HelpLink));

				exception = exception.InnerException;
			}

			return values;
		}

		public IEnumerable<INameValueItem> FromObjects(string name, params object[] objects)
		{
			List<INameValueItem> values = new List<INameValueItem>();

			// Calling FromObjects("x", null) passes a null array, which returns an empty list
			// here, like calling it with no objects.
			if (objects == null || objects.Length < 1)
			{
				return values;
			}

			foreach(object obj in objects)
			{
				// Convert.ToString turns a null element into an empty string, so every element
				// yields exactly one item under the shared name.
				values.Add(new NameValueItem(name, Convert.ToString(obj)));
			}

			return values;
		}

		#endregion
	}
}
