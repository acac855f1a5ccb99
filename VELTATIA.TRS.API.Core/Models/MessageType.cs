namespace VELTATIA.TRS.API.Core.Models
{
	/// <summary>
	/// Implicit values follow declaration order, starting with Confirm at 0. Info, Warn and
	/// Confirmation are other names of Information, Warning and Confirm.
	/// </summary>
	public enum MessageType
	{
		Confirm,
		Question,
		Information,
		Warning,
		Error,
		Success,
		Failed,
		NeedToAccept,
		Validation,
		Fatal,
		Negative,
		Unrelated,
		Info = Information,
		Warn = Warning,
		Confirmation = Confirm,
	}
}
