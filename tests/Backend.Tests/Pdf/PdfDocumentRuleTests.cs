/*
 * Checks what the PDF library does to real files written by PdfFiles. The areas covered are
 * copying pages with their bookmarks, saving more than once, outline open state, link and
 * named-destination resolution, metadata and view settings, stamping and editing text, and
 * FDF/XFDF annotation data. Each test instance gets a fresh container and a fresh temporary
 * folder, and Open resolves a new IDocument and opens a path in it. Most tests change a document,
 * save and close it, and then open the file again through the library or with PDFsharp, so only
 * what reached the disk is checked. Coordinates and sizes are in units of 1/10000 point, as the
 * 720-point baselines near 7200000 show.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf.IO;
using Unity;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using Xunit;

namespace Backend.Tests.Pdf
{
    /// <summary>
    /// What the PDF library keeps or changes in a file: pages, bookmarks, links, named
    /// destinations, document properties and FDF annotation data.
    /// </summary>
    public class PdfDocumentRuleTests
    {
        private readonly IUnityContainer _container = PdfFiles.Container();
        private readonly string _folder = PdfFiles.Folder();

        /// <summary>
        /// The out flag from Open is discarded, since no test here looks at it.
        /// </summary>
        private IDocument Open(string path)
        {
            IDocument document = _container.Resolve<IDocument>();
            document.Open(path, out bool _);
            return document;
        }

        #region Pages and bookmarks
        [Fact]
        public void InsertedPages_ComeAfterTheGivenPage_AndBringTheBookmarksThatLeadIntoThem()
        {
            IDocument target = Open(PdfFiles.Write(_folder, 2, false));
            // The target has two plain pages and the source has four with links and bookmarks, so
            // the insert shows which bookmarks and annotations come along.
            IDocument source = Open(PdfFiles.Write(_folder, 4, true));

            // Source pages 2 to 3 (from 0: 1 and 2) after target page 1 (the last).
            target.InsertPages(source, true, false, 1, 2, target.PageCount - 1);

            // The two original pages plus the two copies.
            Assert.Equal(4, target.PageCount);
            IBookmark module = target.Bookmark.FirstChild;
            // "Module 1" (page 0) and "Module 2" (page 3) lead outside the copied pages: only the
            // two section bookmarks come, at the top level, pointing at the copies.
            Assert.Equal(new[] { ("1.1 Cover letter", "2"), ("1.2 Forms", "3") },
                new[] { module, module.Next }.Select(item => (item.Title, item.Action.Destination)));
            // The copies sit at target pages 2 and 3, right after page 1, which is where the
            // destinations "2" and "3" point. No third top-level bookmark follows them.
            Assert.Null(module.Next.Next);
            // Source page 1 had no annotations, because every sample link is on page 0, so its
            // copy at target page 2 carries none.
            Assert.Equal(0, target.GetPage(2).AnnotationCount);
            // The source is closed before the target is saved, so the later save works from the
            // copies alone.
            source.Close();

            string saved = Path.Combine(_folder, "merged.pdf");
            target.SaveAs(saved);
            target.Close();
            // PDFsharp reopens the merged file independently, which checks that the saved file is
            // readable outside the library.
            Assert.Equal(4, PdfReader.Open(saved, PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void ADocumentSavedTwice_KeepsTheChangesOfBothSaves()
        {
            string path = PdfFiles.Write(_folder, 1, false);
            IDocument document = Open(path);
            // Makes a page of 595 by 842 points. It is read back as page 1 with its crop box top
            // at the height and its right edge at the width.
            document.CreateNewPage(5950000, 8420000, 1);
            document.Save();
            // These changes are added after the first save, so the second save has to write both
            // the new page and these later changes.
            document.Bookmark.AddNewChild("Annex").Action = document.CreateActionByPage("GoTo", 1, "Fit", 0, 0, 0, 0, 0, string.Empty, 0);
            // The en dash checks that a non-ASCII title survives the round trip.
            document.SetInfo("Title", "Dossier – Annex");
            document.Save();
            document.Close();

            IDocument reread = Open(path);
            Assert.Equal(2, reread.PageCount);
            reread.GetPage(1).GetCropBox(out int left, out int top, out int right, out int bottom);
            Assert.Equal((0, 8420000, 5950000, 0), (left, top, right, bottom));
            Assert.Equal(("Annex", "1", "Fit"), (reread.Bookmark.FirstChild.Title, reread.Bookmark.FirstChild.Action.Destination, reread.Bookmark.FirstChild.Action.Magnification));
            Assert.Equal("Dossier – Annex", reread.GetDocInfoProperty("Title"));
            reread.Close();
        }

        [Fact]
        public void ClosedBookmarks_AreWrittenWithANegativeCount_OpenOnesWithTheItemsTheyShow()
        {
            string path = PdfFiles.Write(_folder, 1, false);
            IDocument document = Open(path);
            // The tree is First (set open), which holds A (set closed, containing A.1) and B.
            IBookmark first = document.Bookmark.AddNewChild("First");
            first.AddNewChild("A").AddNewChild("A.1");
            first.AddNewChild("B");
            first.IsOpen = true;
            first.FirstChild.IsOpen = false;
            document.Save();
            document.Close();

            var outlines = PdfReader.Open(path, PdfDocumentOpenMode.Import).Internals.Catalog.Elements.GetDictionary("/Outlines");
            var firstItem = outlines.Elements.GetDictionary("/First");
            // First is open and shows its two children A and B. A.1 is hidden because A is closed.
            Assert.Equal(2, firstItem.Elements.GetInteger("/Count"));
            // A is closed, so its count is the negative of its one hidden descendant.
            Assert.Equal(-1, firstItem.Elements.GetDictionary("/First").Elements.GetInteger("/Count"));
            // The outline root counts every visible item: First, A and B make 3.
            Assert.Equal(3, outlines.Elements.GetInteger("/Count"));
            IDocument reread = Open(path);
            // A.1 lies two levels below a top-level bookmark and reads back with indent 3, so
            // top-level items count as indent 1.
            Assert.Equal((true, false, 3), (reread.Bookmark.FirstChild.IsOpen, reread.Bookmark.FirstChild.FirstChild.IsOpen, reread.Bookmark.FirstChild.FirstChild.FirstChild.Indent));
            reread.Close();
        }
        #endregion

        #region Links and named destinations
        [Fact]
        public void LinksThatLeadNowhere_AreNotValid()
        {
            IDocument document = Open(PdfFiles.Write(_folder, 4, true));
            // Both sample links on page 0 start out valid: the first points at page 2, and the
            // second points at the name Summary.
            IPage page = document.GetPage(0);
            Assert.True(page.GetAnnotation(0).Action.IsValid);
            Assert.True(page.GetAnnotation(1).Action.IsValid);

            // The page of the first link and the target of the named one go away.
            document.DeletePage(2);
            page = document.GetPage(0);
            // The 255 is the link's line colour, which is read back below through IAnnotation2.
            IAnnotation broken = page.AddAnnotation("Link", 255, 10000, 100000, 100000, 200000, 120000);
            broken.Action = document.CreateActionByName("GoTo", "Nowhere", string.Empty, 0);

            // This link pointed at page 2, which no longer exists after the delete.
            Assert.False(page.GetAnnotation(0).Action.IsValid);
            Assert.False(page.GetAnnotation(page.AnnotationCount - 1).Action.IsValid);
            // An unknown name resolves to -1 instead of a page index.
            Assert.Equal(-1, document.ResolveName("Nowhere"));
            Assert.Equal(255, ((IAnnotation2)page.GetAnnotation(page.AnnotationCount - 1)).LineColor);
            document.Close();
        }

        [Fact]
        public void NamedDestinations_AreAddedReplacedOnlyWhenAskedAndResolveToTheirPage()
        {
            string path = PdfFiles.Write(_folder, 4, true);
            IDocument document = Open(path);
            // The sample's name tree maps Summary to page 1.
            Assert.Equal(1, document.ResolveName("Summary"));

            document.AddNamedDestination("Annex", 3, "XYZ", 0, 0, 7920000, 0, 20000, false);
            // With the last argument false, an existing name is left as it is, so Summary still
            // resolves to page 1. The call with true below replaces it.
            document.AddNamedDestination("Summary", 2, "Fit", 0, 0, 0, 0, 0, false);
            Assert.Equal(1, document.ResolveName("Summary"));
            document.AddNamedDestination("Summary", 2, "Fit", 0, 0, 0, 0, 0, true);
            document.Save();
            document.Close();

            IDocument reread = Open(path);
            // Only Summary and Annex remain, so replacing a name does not add a second entry.
            Assert.Equal(2, reread.NamedDestinationCount);
            INamedDestination annex = Enumerable.Range(0, reread.NamedDestinationCount).Select(reread.GetNamedDestination).Single(item => item.Name == "Annex");
            // The top of 7920000 is the top of the 792-point page, and zoom 20000 comes back as
            // given.
            Assert.Equal((3, "XYZ", 7920000, 20000), (annex.Page, annex.ActionType, annex.ActionTopCoord, annex.ActionZoom));
            Assert.Equal(2, reread.ResolveName("Summary"));
            // The link that used the name now leads to the page the name was moved to.
            Assert.Equal("Summary", reread.GetPage(0).GetAnnotation(1).Action.Destination);
            // The sample wrote FitH for Summary, so Fit here comes from the replaced destination.
            Assert.Equal("Fit", reread.GetPage(0).GetAnnotation(1).Action.Magnification);
            reread.Close();
        }
        #endregion

        #region Properties
        [Fact]
        public void TableMetadata_IsKeptInTheXmpPacketPerNamespace()
        {
            string path = PdfFiles.Write(_folder, 1, false);
            IDocument document = Open(path);
            document.SetMetaData("http://ns.garvanex.com/publisher/4.0/", "<row row-text='Module 1'/>");
            // This sets the same namespace again, and the read below returns only this second
            // value.
            document.SetMetaData("http://ns.garvanex.com/publisher/4.0/", "<row row-text='Module 2'/>");
            document.SetMetaData("urn:other", "<x/>");
            document.InitialView = 3;
            document.LayoutMode = LayoutMode.ContinuousFacing;
            document.Save();
            document.Close();

            IDocument reread = Open(path);
            // The XML comes back re-serialized: single quotes become double quotes, and an empty
            // element gains a space before the closing slash.
            Assert.Equal("<row row-text=\"Module 2\" />", reread.GetMetaData("http://ns.garvanex.com/publisher/4.0/"));
            Assert.Equal("<x />", reread.GetMetaData("urn:other"));
            // A namespace that was never set reads as an empty string, not null.
            Assert.Equal("", reread.GetMetaData("urn:none"));
            Assert.Equal((3, LayoutMode.ContinuousFacing), (reread.InitialView, reread.LayoutMode));
            // Nothing here sets security, so the check reports none.
            Assert.False(reread.IsSecurityApplied(1, 1));
            reread.Close();
        }

        [Fact]
        public void StampedText_IsReadBackFromThePage()
        {
            string path = PdfFiles.Write(_folder, 1, false);
            IDocument document = Open(path);
            IText text = document.CreateNewText();
            text.Text = "Module 2.3";
            text.FontFamily = "Arial";
            // 100000 is 10 points, and ten characters of Arial at that size must measure between
            // 30 and 80 points.
            text.FontSize = 100000;
            int width = text.GetWidthOfText(text.Text);
            Assert.InRange(width, 300000, 800000);
            // Stamps the text in blue into a box at left 720000 and bottom 360000, 2000000 wide
            // and 200000 high.
            document.GetPage(0).StampTextEx(720000, 360000, 2000000, 200000, 0x0000FF, text);
            document.Save();
            document.Close();

            IDocument reread = Open(path);
            // Reads with left, top, right, bottom. The top of 560000 is 360000 + 200000 and the
            // right of 2720000 is 720000 + 2000000, so the rectangle covers the stamped box with a
            // small margin on the left.
            IText read = reread.GetPage(0).GetText(700000, 560000, 2720000, 340000);
            Assert.Equal(("Module 2.3", 0x0000FF), (read.Text, read.StrokeColor));
            reread.Close();
        }

        [Fact]
        public void TextInARectangle_IsRecolouredOrTakenOut_AndTheTextAroundItStays()
        {
            string path = PdfFiles.Write(_folder, 4, true);
            IDocument document = Open(path);
            IPage page = document.GetPage(0);
            // "Page 1" sits on the baseline 720 points up, "Results" on 648, "Summary" on 576.
            page.SetTextColor(700000, 7100000, 1500000, 7300000, 0x00FF00);
            // The band from 640 to 660 points holds only Results, at 648.
            page.RemoveText(700000, 6600000, 1500000, 6400000);
            document.Save();
            document.Close();

            IDocument reread = Open(path);
            page = reread.GetPage(0);
            // Reads with the upper y first, and the colour set above is reported as the stroke
            // colour.
            Assert.Equal(("Page 1", 0x00FF00), (page.GetText(700000, 7300000, 1500000, 7100000).Text, page.GetText(700000, 7300000, 1500000, 7100000).StrokeColor));
            Assert.Equal("", page.GetText(700000, 6600000, 1500000, 6400000).Text);
            IText summary = page.GetText(700000, 5850000, 1500000, 5700000);
            // Summary was neither recoloured nor removed, so it keeps black (0) and its x stays
            // near 72 points (720000).
            Assert.Equal(("Summary", 0), (summary.Text, summary.StrokeColor));
            Assert.InRange(summary.X, 715000, 725000);
            reread.Close();
        }
        #endregion

        #region FDF
        [Fact]
        public void FdfFromOtherWriters_WithoutCrossReferences_IsRead_AndItsPopupsAndRepliesBecomeXfdf()
        {
            // A hand-written FDF with no cross-reference table. It holds two Text notes, the first
            // with a Popup and the second replying to it through IRT, plus a custom key whose
            // literal string has escaped parentheses.
            string fdf = "%FDF-1.2\n1 0 obj<</FDF<</Annots[2 0 R 3 0 R 4 0 R]/F(dossier.pdf)>>>>endobj\n" +
                "2 0 obj<</Type/Annot/Subtype/Text/Page 2/Rect[10 10 30 30]/NM(n-1)/T(anna)/Contents<FEFF00C40062>/Popup 3 0 R/VELVOVO:CREATEDBY(Anna \\(QA\\))>>endobj\n" +
                "3 0 obj<</Type/Annot/Subtype/Popup/Page 2/Rect[40 40 200 100]/Open false/Parent 2 0 R>>endobj\n" +
                "4 0 obj<</Type/Annot/Subtype/Text/Page 2/Rect[10 40 30 60]/NM(n-2)/T(ben)/IRT 2 0 R/Contents(Agreed)>>endobj\n" +
                "trailer\n<</Root 1 0 R>>\n%%EOF\n";
            using (IFdfDocument2 document = _container.Resolve<IFdfDocument2>())
            {
                // Latin-1 maps each character to one byte, so the text goes in byte for byte.
                document.Open(Encoding.Latin1.GetBytes(fdf));
                var entries = document.GetAllDictionary();
                // All three annotations, the popup included, come back as entries.
                Assert.Equal(3, entries.Count);
                // Page stays the string "2" as written, the hex-encoded Contents is decoded to
                // text, and the escaped parentheses lose their backslashes.
                Assert.Equal(("n-1", "2", "Äb", "Anna (QA)"), (entries[0]["NM"], entries[0]["Page"], entries[0]["Contents"], entries[0]["VELVOVO:CREATEDBY"]));

                var xml = new System.Xml.XmlDocument();
                xml.LoadXml(document.SaveAsXFDF());
                var annots = xml.DocumentElement["annots"].ChildNodes.Cast<System.Xml.XmlElement>().ToList();
                // The popup gets no element of its own, so only the two notes appear.
                Assert.Equal(new[] { "text", "text" }, annots.Select(item => item.Name));
                // The popup's /Open false shows up as open="no" on a popup child of the note that
                // owns it.
                Assert.Equal("no", annots[0]["popup"].GetAttribute("open"));
                // The IRT reference becomes the NM of the note being replied to.
                Assert.Equal("n-1", annots[1].GetAttribute("inreplyto"));
                Assert.Equal("dossier.pdf", xml.DocumentElement["f"].GetAttribute("href"));
            }
        }

        [Fact]
        public void FdfEntries_AreSetOnlyOnTheAnnotationWithTheKey_AndSurviveSavingAsFdf()
        {
            string path = Path.Combine(_folder, "annots.fdf");
            using (IFdfDocument2 document = _container.Resolve<IFdfDocument2>())
            {
                // The string overload reads XFDF. The highlight carries custom data in an element
                // that has no matching FDF field.
                document.Open("<xfdf xmlns='http://ns.adobe.com/xfdf/'><annots><highlight page='0' name='h-1' coords='1,2,3,4,5,6,7,8' rect='1,2,7,8'><trn-custom-data bytes='{&quot;trn-annot-preview&quot;:&quot;dose&quot;}'/></highlight></annots></xfdf>");
                // Entries are matched to annotations by the NM key. h-1 gets the user name, and
                // the entry for "missing" matches no annotation and is dropped.
                document.SetAllDictionary(new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>
                {
                    new System.Collections.Generic.Dictionary<string, string> { { "NM", "h-1" }, { "VELVOVO:USERNAME", "Zoë" } },
                    new System.Collections.Generic.Dictionary<string, string> { { "NM", "missing" }, { "VELVOVO:USERNAME", "nobody" } }
                }, "NM");
                document.Save(path);
            }
            using (IFdfDocument2 document = _container.Resolve<IFdfDocument2>())
            {
                // The byte overload reads the FDF that was just saved.
                document.Open(File.ReadAllBytes(path));
                var entries = document.GetAllDictionary().Single();
                // The coords attribute comes back as space-separated QuadPoints, and the XFDF
                // element name comes back as the Subtype.
                Assert.Equal(("Zoë", "Highlight", "1 2 3 4 5 6 7 8"), (entries["VELVOVO:USERNAME"], entries["Subtype"], entries["QuadPoints"]));
                string xfdf = document.SaveAsXFDF();
                // The custom data survives the trip through FDF.
                Assert.Contains("trn-annot-preview&quot;:&quot;dose&quot;", xfdf);
                Assert.DoesNotContain("nobody", xfdf);
            }
        }
        #endregion
    }
}
