// Part of the PDF library stand-in (see Library.cs): finds the TrueType fonts of this machine for
// PDFsharp, which has no platform fonts off Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// Resolves a family by the font files' names (DejaVuSans-Bold.ttf is family "DejaVu Sans",
    /// bold); a family the machine lacks falls back to a serif, monospaced or sans face by its name.
    /// </summary>
    public class SystemFontResolver : IFontResolver
    {
        private static readonly string[] FontFolders =
        {
            "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts"),
            Environment.GetFolderPath(Environment.SpecialFolder.Fonts)
        };

        private readonly Lazy<Dictionary<string, string>> _faces = new Lazy<Dictionary<string, string>>(ScanFaces);

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var faces = _faces.Value;
            if (faces.Count == 0) return null;
            string family = Normalize(familyName);
            if (!faces.Keys.Any(k => k.StartsWith(family + "|", StringComparison.Ordinal)))
            {
                string name = familyName.ToLowerInvariant();
                if (name.Contains("courier") || name.Contains("mono") || name.Contains("consol")) family = "dejavusansmono";
                else if (name.Contains("times") || name.Contains("serif") || name.Contains("roman") || name.Contains("georgia") || name.Contains("garamond")) family = "dejavuserif";
                else family = "dejavusans";
                if (!faces.Keys.Any(k => k.StartsWith(family + "|", StringComparison.Ordinal)))
                    family = faces.Keys.First().Split('|')[0];
            }
            string style = (isBold ? "b" : "") + (isItalic ? "i" : "");
            foreach (string candidate in new[] { style, isBold ? "b" : "", isItalic ? "i" : "", "" })
            {
                if (faces.ContainsKey(family + "|" + candidate))
                {
                    // Bold or italic the face lacks is simulated by PDFsharp.
                    return new FontResolverInfo(family + "|" + candidate, isBold && !candidate.Contains("b"), isItalic && !candidate.Contains("i"));
                }
            }
            string any = faces.Keys.First(k => k.StartsWith(family + "|", StringComparison.Ordinal));
            return new FontResolverInfo(any, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return _faces.Value.TryGetValue(faceName, out string path) ? File.ReadAllBytes(path) : null;
        }

        private static string Normalize(string family)
        {
            return new string((family ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }

        /// <summary>
        /// Face key "family|style" (style "", "b", "i" or "bi") to the file; the first file of a
        /// key wins.
        /// </summary>
        private static Dictionary<string, string> ScanFaces()
        {
            var faces = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string folder in FontFolders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
            {
                foreach (string file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string stem = Path.GetFileNameWithoutExtension(file);
                    string family = stem, style = "";
                    int dash = stem.LastIndexOf('-');
                    if (dash > 0)
                    {
                        string suffix = stem.Substring(dash + 1).ToLowerInvariant();
                        bool bold = suffix.Contains("bold"), italic = suffix.Contains("italic") || suffix.Contains("oblique");
                        if (bold || italic || suffix == "regular" || suffix == "book")
                        {
                            family = stem.Substring(0, dash);
                            style = (bold ? "b" : "") + (italic ? "i" : "");
                        }
                        else continue;
                    }
                    string key = Normalize(family) + "|" + style;
                    if (!faces.ContainsKey(key)) faces.Add(key, file);
                }
            }
            return faces;
        }
    }
}
