/*
 * Reads one appSettings value by key from the application configuration file.
 */
using System.Configuration;

namespace VELTATIA.TRS.Common.Win.Base
{
	public class AppSettings
	{
		public static string Get( string name )
		{
			return ConfigurationManager.AppSettings[name];
		}
	}
}
