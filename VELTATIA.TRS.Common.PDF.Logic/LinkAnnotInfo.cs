/*
 * Plain data for a link annotation: its rectangle, page, action, appearance and stored keys. Two
 * helpers read a link's appearance and its visible text through the PDF page and annotation
 * interfaces.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public class LinkAnnotAppearance
    {
        /// <summary>
        /// Through Translation, these defaults read as Invert highlight, Solid line and Thin width,
        /// and color 0 reads as black in ColorEx.
        /// </summary>
        public int HighlightStyle = 1/*Fab_P_INVERT*/;
        public int LineStyle = 1/*PDAnnotLineStyle_eLSSolid*/;
        public int LineThickness = 1;
        public int ColorValue = 0/*Color.Black.ToColorRef()*/;
    }

    public class LinkAnnotInfo
    {
        #region LinkAnnot Info
        public FixedRect AnnotRect = new FixedRect();
        public int AnnotIndex = -1;
        public bool Visible = true;
        
        /// <summary>
        /// Zero-based in memory; the default -1 is written to JSON as 0.
        /// </summary>
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int SourcePage = -1;
        public ActionInfo ActionInfo = new ActionInfo();
        public string LinkWord;
        public LinkAnnotAppearance AnnotAppearance = new LinkAnnotAppearance();
        public long HyperLinkKey = -1;
        public long Status = -1;
        public bool IsReconciled = false;
        public bool IsMigrate = false;
        public string GroupName;

        public int TextColor 
        {
            get;
            set;
        }
        #endregion

        #region Method 
        /// <summary>
        /// Thickness and style are read from any IAnnotation. Color and highlight style are read
        /// only when the object also implements IAnnotation2; otherwise their defaults stay.
        /// </summary>
        public static LinkAnnotAppearance GetLinkAppearance(IAnnotation anno)
        {
            LinkAnnotAppearance linkAppearance = new LinkAnnotAppearance();
            linkAppearance.LineThickness = anno.LineThickness;
            linkAppearance.LineStyle = anno.LineStyle;

            IAnnotation2 annoObj2 = anno as IAnnotation2;

            if (annoObj2 != null)
            {
                linkAppearance.ColorValue = annoObj2.LineColor;
                linkAppearance.HighlightStyle = annoObj2.HighlightStyle;
            }

            return linkAppearance;
        }

        /// <summary>
        /// The outputs start as empty text and color 0. They change only when anno's SubType is
        /// exactly Link and text is found under its rectangle. Any exception during the lookup is
        /// swallowed and leaves the outputs as they were.
        /// </summary>
        public static void GetLinkText(IPage page, IAnnotation anno, out string linkText, out int color)
        {
            linkText = string.Empty;
            color = 0;
            int top, left, right, bottom;

            try
            {
                if (page != null && anno != null)
                {
                    if (anno.SubType == "Link")
                    {
                        anno.GetRect(out left, out top, out right, out bottom);
                        IText objectText = page.GetText(left, top, right, bottom);
                        if (objectText != null)
                        {
                            linkText = objectText.Text;
                            color = objectText.StrokeColor;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        #endregion
    }
}
