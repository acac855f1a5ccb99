/*
 * Parses a level string into an ArrayList; a second method handles level strings containing
 * spaces.
 */
using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
	/// <summary>
	/// Summary description for IStringParser.
	/// </summary>
	public interface IStringParser
	{
		ArrayList ParseLevelString(string levels);
        ArrayList ParseLevelStringWithSpaces(string levels);
	}
}
