/*
 * Enum naming how widely something applies across a logical tree's levels.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum LogicalTreeApplication
	{
		All,
		FirstLevel,
		SpecificLevels,
		/// <summary>
		/// Aliases: AllLevels is All, CurrentLevelOnly is FirstLevel.
		/// </summary>
		AllLevels = All,
		CurrentLevelOnly = FirstLevel
	}
}
