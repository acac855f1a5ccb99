/*
 * Attribute data types numbered 0 to 6, BOOLEAN first and UNKNOWN last.
 */
namespace VELTATIA.TRS.API.Core.Models
{
	public enum DocumentumAttributeDataType
	{
		// implicit 0, 1, 2...
		BOOLEAN, INTEGER, STRING, ID, DATETIME, DOUBLE, UNKNOWN,
	}
}
