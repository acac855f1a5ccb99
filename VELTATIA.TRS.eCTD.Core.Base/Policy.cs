using System;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class Policy : IPolicy
	{
		#region Private Members
		private readonly IJobOptions _options = null;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Policy"/> class.
		/// </summary>
		/// <param name="options">The options.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public Policy(IJobOptions options)
		{
			if (options == null) throw new ArgumentNullException("options");

			_options = options;
		}

		/// <summary>
		/// Determines whether the specified name is allowed.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>true, if allowed</returns>
		public bool IsAllowed(string name)
		{
			// Reads the current global context's settings on every call, so the result follows any
			// later change to those settings.
			IConfigurationSettings settings = Context.CurrentContext.CurrentSettings;

			switch (name)
			{
				case "Pdf":
					return _options.VerifySecurity || _options.AdditionalValidation
						|| (settings.LinkAuditor && _options.ValidateLinks)
						|| _options.Verifypdf;
				case "Pdf\\Security":
					return _options.VerifySecurity;
				case "Pdf\\Link":
				// Bookmark checks depend on link checks, so they share the same link-audit
				// condition.
				case "Pdf\\Bookmark\\HasChildren": // Bookmark validation is inter-related with link validation. So Skipping bookmark validation along with link validation.
				case "Pdf\\Bookmark\\Level":
					return settings.LinkAuditor && _options.ValidateLinks;
				case "Pdf\\PageMode":
				case "Pdf\\Version":
				case "Pdf\\Linearized":
				case "Eaf\\Util":
				case "Submission":
					return _options.AdditionalValidation;
				case "Leaf\\HRef\\Name":
					return _options.CheckNameConvention;
				default:
					// Any name not listed here is always allowed.
					return true;
			}
		}
	}
}
