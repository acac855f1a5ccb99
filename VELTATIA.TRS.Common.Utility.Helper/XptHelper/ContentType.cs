/*
 * Names three kinds of content: character (0), date (1) and date-time (2).
 */
namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
	enum ContentType

	{

		Char = 0,

		Date,

		DateTime

	}
}
