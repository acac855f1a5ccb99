/*
 * Three actions for a failed condition; Nothing is the zero default value.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
	public enum ConditionFailedAction
	{
		Nothing,
		Exclude,
		Disable
	}
}
