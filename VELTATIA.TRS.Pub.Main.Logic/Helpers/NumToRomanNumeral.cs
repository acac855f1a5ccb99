/*
 * Converts an integer to a Roman numeral string, either in plain ASCII letters or in Unicode
 * numeral characters that also cover 4000 through 10000. Both public methods map zero to "N". Each
 * then builds a descending value table with a parallel symbol table and hands both to a shared
 * greedy builder, which repeatedly subtracts the largest value that still fits.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.Helpers
{
	public class NumToRomanNumeral
	{
		public static string NumberToRomanNumeral(int number)
		{
			if(number == 0) return "N";

			// The two arrays are index-aligned and must stay in descending order, subtractive
			// pairs included. For 1994 the builder emits M, CM, XC and IV, giving "MCMXCIV";
			// values of 4000 or more repeat M, so 4000 gives "MMMM".
			int[] values = new int[]{ 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] numerals = new string[]{ "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
			
			return BuildNumber(number, values, numerals);
		}

		public static string NumberToRomanNumeralUnicode(int number)
		{
			if(number == 0) return "N";
			// Uses the same greedy scheme with 10000, 9000, 5000 and 4000 added on top, so 14000
			// yields the 10000 symbol followed by the 4000 pair. Each numerals entry matches the
			// value at the same index.
			int[] values = new int[]{ 10000, 9000, 5000, 4000, 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] numerals = new string[]{ System.Convert.ToString((char)0x2182), System.Convert.ToString((char)0x216F) + System.Convert.ToString((char)0x2182), 
									     System.Convert.ToString((char)0x2181), System.Convert.ToString((char)0x216F) + System.Convert.ToString((char)0x2181),  
									     System.Convert.ToString((char)0x216F), System.Convert.ToString((char)0x216D)+System.Convert.ToString((char)0x216F),  
									     System.Convert.ToString((char)0x216E), System.Convert.ToString((char)0x216D)+System.Convert.ToString((char)0x216E),  
									     System.Convert.ToString((char)0x216D), System.Convert.ToString((char)0x2179) + System.Convert.ToString((char)0x216D),  
									     System.Convert.ToString((char)0x216C), System.Convert.ToString((char)0x2179) + System.Convert.ToString((char)0x216C),  
									     System.Convert.ToString((char)0x2179), System.Convert.ToString((char)0x2178),  
									     System.Convert.ToString((char)0x2174), System.Convert.ToString((char)0x2173), System.Convert.ToString((char)0x2170) }
								   ;
			
			return BuildNumber(number, values, numerals);
		}
		private static string BuildNumber(int number, int[] values, string[] numerals)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			// Negative input never enters the while loop, so it yields an empty string rather than
			// "N".
			for(int i=0;i<numerals.Length;i++)
			{
				while(number >=values[i])
				{
					number -=values[i];
					sb.Append(numerals[i]);
				}
			}
			
			return sb.ToString();
		}
	}
}
