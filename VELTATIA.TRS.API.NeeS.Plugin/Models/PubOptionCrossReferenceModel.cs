/*
 * Carries the cross-reference publishing options as a flat set of properties: whether cross
 * references are processed, their format string, pattern, margin and font, inline or margin
 * placement, and the superscript and same-volume stamping flags. The full constructor copies each
 * argument to the property of the same meaning, one for one.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionCrossReferenceModel
    {
        public bool IsProcessCross { get; set; }
        public string XrefFormatString { get; set; }
        public string XrefPattern { get; set; }
        public string XrefMargin { get; set; }
        public string XrefFont { get; set; }
        public bool IsInline { get; set; }
        public bool IsMargin { get; set; }
        public bool XRefNoStampIfInSameVol { get; set; }
        public bool XRefAddSuperScript { get; set; }
        public bool IsChange { get; set; }

        /// <summary>
        /// IsChange has no parameter, so after this constructor it stays false until a caller sets
        /// it.
        /// </summary>
        public PubOptionCrossReferenceModel(bool isProcessCross, string xrefFormatString, string xrefPattern, string xrefMargin,
            string xrefFont, bool isInline, bool isMargin, bool xRefNoStampIfInSameVol, bool xRefAddSuperScript) {
            IsProcessCross = isProcessCross;
            XrefFormatString = xrefFormatString;
            XrefPattern = xrefPattern;
            XrefMargin = xrefMargin;
            XrefFont = xrefFont;
            IsInline = isInline;
            IsMargin = isMargin;
            XRefNoStampIfInSameVol = xRefNoStampIfInSameVol;
            XRefAddSuperScript = xRefAddSuperScript;
        }

        public PubOptionCrossReferenceModel()
        {
        }
    }
}
