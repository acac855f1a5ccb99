namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Inform is the first member, so it is the enum's default value.
	/// </summary>
	public enum FileErrorPolicy
	{
		/// <summary>
		/// Inform the user and give them the option to continue, retry or cancel.
		/// Typical default behaviour.
		/// </summary>
		Inform,
		/// <summary>
		/// Inform the user that the operation has failed, but ask the user for
		/// permission to save the file to an alternate location.
		/// </summary>
		ProvideAlternative,
	}
}
