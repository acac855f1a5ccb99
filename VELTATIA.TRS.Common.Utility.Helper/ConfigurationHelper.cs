using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	/// <summary>
	/// Configuration section handler that also reads name/value sections of the configuration file.
	/// </summary>	
	public class ConfigurationHelper : IConfigurationSectionHandler
	{
		/// <summary>
		/// The field is static, so every instance shares the section that was read last.
		/// </summary>
		private static NameValueCollection keys;

		public object Create(object parent, object input, XmlNode node)
		{
			// The handler returns null for any section it is registered on.
			return null;
		}

		/// <summary>
		/// this function loads up the entries of a specific section of the web.config file.
		/// </summary>
		public NameValueCollection GetConfigCollection(string key)
		{
			if(StringHelper.IsNullOrEmpty(key, true))
				throw new ArgumentNullException();

			keys = (NameValueCollection) ConfigurationManager.GetSection(key);
			return keys;
		}

		private string Format(string format, params object[] args)
		{
			// A null format becomes empty, and with no args the trimmed text is returned as is,
			// with no placeholder substitution.
			format = format == null ? string.Empty : format.Trim();
			if(args == null || args.Length == 0)
				return format;
			else
				return string.Format(format, args);
		}
	}
}
