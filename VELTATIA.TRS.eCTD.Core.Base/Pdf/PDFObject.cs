/*
 * Small PDF helpers: an annotation wrapper that lazily works out display text for link
 * annotations, a helper that sets an action on either an annotation or a bookmark, and a comparer
 * that orders numbers from largest to smallest.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using log4net;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.Eventing.Reader;
using System.Reflection;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public sealed class Annotation : Interface.Pdf.IAnnotation
    {
        public readonly uint Index;
        private string text;
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object LockedObj = new object();

        public Annotation(Page page, VELTATIA.TRS.Common.PDF.Interface.IAnnotation annotation, uint index)
        {
            Page = page
                ;
            Handle = annotation;
            Index = index;
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the references to the handle and page without disposing either of them.
        /// </summary>
        public void Dispose()
        {
            this.Handle = null;
            this.Page = null;
        }

        #endregion

        public Interface.Pdf.IPage Page { get; private set; }

        /// <summary>
        /// Get the underlying annotation handle.
        /// </summary>
        public VELTATIA.TRS.Common.PDF.Interface.IAnnotation Handle { get; private set; }

        /// <summary>
        /// Get annotation text.
        /// </summary>

        public string Text {
            get {
                if (this.text == null) {
                    // Only Link annotations get text; the configured DefaultLinkText is used when
                    // it is set, and otherwise the text lying inside the link's rectangle on its
                    // page is read.
                    if (this.Handle.SubType == "Link")
                    {
                        this.text = ConfigurationManager.AppSettings["DefaultLinkText"];
                        if (Common.Utility.Helper.StringHelper.IsNullOrEmpty(text, true))
                        {
                            try
                            {
                                Int32 x1, y1, x2, y2;
                                y2 = 0;
                                Handle.GetRect(out x1, out y1, out x2, out y2);

                                IText text = this.Page.Handle.GetText(x1, y1, x2, y2);

                                if (text != null)
                                {
                                    this.text = text.Text;
                                    // Long text is cut to 100 characters: a 150-character string
                                    // keeps its first 97 characters and gains "...".
                                    if (this.text != null
                                        && this.text.Length > 100)
                                        this.text = this.text.Substring(0, 97) + "...";
                                }
                            }
                            catch (Exception ex)
                            {
                                // A read failure is only logged and leaves the text to fall back
                                // to empty.
                                Log.Error("Failed to read text of annotation", ex);
                            }

                        }
                    }
                    // A null result becomes the empty string and is cached, so neither the setting
                    // nor the page text is read again for this instance.
                    this.text = this.text ?? string.Empty;
                }
                return this.text;
            }
        }
    }

    public class DocumentDelegateHelper
    {
        readonly IAnnotation annotation;
        readonly IBookmark bookmark;

        internal DocumentDelegateHelper(IAnnotation annotation)
        { 
            this.annotation = annotation;
        }
        
        internal DocumentDelegateHelper(IBookmark bookmark)
        {
            this.bookmark = bookmark;
        }
        
        /// <summary>
        /// A helper made from a bookmark sets the bookmark's action; a helper made from an
        /// annotation has no bookmark and sets the annotation's action.
        /// </summary>
        internal void SetAction(IAction action)
        {
            if (bookmark == null)
                annotation.Action = action;
            else
                bookmark.Action = action;
        }
    }
    public class DescendingNumberComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            // Subtracts x from y so larger values sort first: Compare(3, 5) gives 2, which places
            // 5 before 3.
            return Convert.ToInt32(y) - Convert.ToInt32(x);
        }
    }
}
