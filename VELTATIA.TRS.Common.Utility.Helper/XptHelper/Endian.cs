/*
 * Byte orders, big-endian 1 and little-endian 2; an unset Endian is 0, which no member names.
 */
namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
	public enum Endian

	{ 

		BigEndian = 1, 

		LittleEndian = 2 

	}
}
