/*
 * Reads two per-user boolean flags from the property service, keyed by the logged-in user's name,
 * and returns false when no user is logged in.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System;
using Unity;
using Unity;

namespace VELTATIA.TRS.Pub.Framework.Logic.Utilities
{
	/// <summary>
	///   Reads the user's display preference settings.
	/// </summary>
	public class PreferenceSettingsUtilities
	{
		#region Properties
		[Dependency]
		/// <summary>
		///     Gets or sets the get service helper.
		/// </summary>
		public Func<IServiceHelper> GetServiceHelper { get; set; }
		public bool ShowNewVersionIndicator
		{
			get
			{
				if (null == GetServiceHelper().LoginService.User)
				{
					return false;
				}
				// The key includes the user name, so a user named admin reads
				// NewVersionIndicator.Show.admin; an unset property falls back to the string
				// False.
				return new ConvertHelper()
					.ToBoolean(GetServiceHelper().PropertyService.GetProperty($"NewVersionIndicator.Show.{GetServiceHelper().LoginService.User.Name}", "False"));
			}
		}

		public bool ShowPdfRenditionIndicator
		{
			get
			{
				if (null == GetServiceHelper().LoginService.User)
				{
					return false;
				}
				return new ConvertHelper()
					.ToBoolean(GetServiceHelper().PropertyService.GetProperty($"PdfRenditionIndicator.Show.{GetServiceHelper().LoginService.User.Name}", "False"));
			}
		}
		#endregion
	}
}
