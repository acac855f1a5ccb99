/*
 * Font resolver for PdfSharp that maps requested family names to one of three font files under
 * Content/Fonts next to the assembly. ResolveTypeface turns a family into a face name, and
 * PdfSharp then passes that face name to GetFont, which reads the matching file's bytes. Any
 * unknown family or face falls back to Tinos.
 */
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace VELTATIA.TRS.API.Viewer.Plugin.Helper
{
    public class FontHelper : IFontResolver
    {
        private static readonly string AssemblyDir = Path.GetDirectoryName(typeof(FontHelper).Assembly.Location);
        private static readonly string FontPath = Path.Combine(AssemblyDir, "Content", "Fonts");
        private static readonly string RegularFontPath = Path.Combine(FontPath, "Arial-UnicodeMS.otf");
        private static readonly string RegularSimsun = Path.Combine(FontPath, "SimSun-Regular.ttf");
        private static readonly string RegularTinos = Path.Combine(FontPath, "Tinos.ttf");

        /// <summary>
        /// Keys must match the face names ResolveTypeface returns; lookup ignores case.
        /// </summary>
        private static readonly Dictionary<string, string> FontPaths =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                { "Arial-UnicodeMS-Regular", RegularFontPath },
                { "SimSun-Regular", RegularSimsun },
                { "Tinos-Regular", RegularTinos }
            };

        #region IFontResolver Members

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName.Equals("Arial-UnicodeMS", System.StringComparison.OrdinalIgnoreCase))
            {
                // Bold is never simulated, while a requested italic is simulated on the regular
                // face.
                return new FontResolverInfo("Arial-UnicodeMS-Regular", false, isItalic);
            }
            if (familyName.Equals("SimSun", System.StringComparison.OrdinalIgnoreCase))
            {
                return new FontResolverInfo("SimSun-Regular", false, isItalic);
            }
            return new FontResolverInfo("Tinos-Regular", false, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            if (FontPaths.TryGetValue(faceName, out string value))
            {
                return File.ReadAllBytes(value);
            }

            // Unknown face names, e.g. "Arial-Bold", get the Tinos bytes.
            return File.ReadAllBytes(RegularTinos);
        }

        #endregion
    }
}
