namespace VELTATIA.TRS.Common.Core.Interface.Enums
{
	/// <summary>
	/// Operation to do when updating of sequence of categories or metadata.
	/// </summary>
	public enum MetadataOperation
	{
		/// <summary>
		/// The category should be moved up
		/// </summary>
		MoveUp,
		
		/// <summary>
		/// The category should be move down.
		/// </summary>
		MoveDown 
	}
}
