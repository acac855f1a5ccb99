/*
 * Converts between System.Drawing colors and Win32 COLORREF integers through ColorTranslator. It
 * also formats a color as three zero-padded channels, so the integer 255 becomes RGB(255,000,000).
 */
using System.Drawing;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public static class ColorEx
    {
        public static int ToColorRef(this Color color)
        {
            return ColorTranslator.ToWin32(color);
        }

        public static Color ToColor(this int color)
        {
            return ColorTranslator.FromWin32(color);
        }

        public static string ToRGBString(this int colorValue)
        {
            return ToRGBString(colorValue.ToColor());
        }

        public static string ToRGBString(this Color color)
        {
            return $"RGB({color.R.ToString("000")},{color.G.ToString("000")},{color.B.ToString("000")})";
        }
    }
}
