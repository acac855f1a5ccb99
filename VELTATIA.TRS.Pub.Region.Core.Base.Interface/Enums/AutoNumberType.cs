/*
 * Lists the numbering styles an automatic numbering level can use.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum AutoNumberType
	{
		Number,
		LowerLetter,
		UpperLetter,
		RomanNumeral,
		RomanNumeralUnicode
	}
}
