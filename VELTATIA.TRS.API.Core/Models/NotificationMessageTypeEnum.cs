/*
 * Notification kinds with explicit values; MyReview is declared first but valued 3.
 */
namespace VELTATIA.TRS.API.Core.Models
{
	public enum NotificationMessageTypeEnum
	{
		MyReview = 3,
		JobQueue = 1,
		SystemAlert = 2
	}
}
