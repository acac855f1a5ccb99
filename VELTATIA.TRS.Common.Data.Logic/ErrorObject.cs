/*
 * Pairs a string key with a string value; both start null.
 */
namespace VELTATIA.TRS.Common.Data.Logic
{
	public class ErrorObject
	{
		public ErrorObject()
		{
		}
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
