namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// OK is the default value, so an unset result reads as success.
	/// </summary>
	public enum FileOperationResult
	{
		/// <summary>
		/// The file operation completed without exception.
		/// </summary>
		OK,
		/// <summary>
		/// An error occurred and the file was not saved.
		/// </summary>
		Failed,
		/// <summary>
		/// An error occurred saving the file to its original location and the user
		/// opted to save it to an alternate location.
		/// </summary>
		SavedAlternatively
	}
}
