namespace VELTATIA.TRS.API.Core.Models
{
	/// <summary>
	/// Implicit values follow declaration order, starting with Confirm at 0.
	/// </summary>
	public enum MessageType
	{
		Confirm,
		Question,
		Information,
		Warning,
		Error,
		Success,
	}
}
